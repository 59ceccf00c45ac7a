using System;

namespace DigitalStorage
{
    interface IDigitalStorage
    {
        /// <summary>
        /// Adds every metadata file of the directory to the index of the DSL.
        /// </summary>
        void IndexDirectory(Guid guidDSL, string directory);
    }
}
