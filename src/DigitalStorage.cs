/*
 * Loads metadata files into the Lucene index of one DSL. Each *.json file in a directory holds a
 * list of index terms, as Document.SetMetadata writes them, and DocumentIndexer replaces any entry
 * with the same guid. The writer commits only when disposed at the end of the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Indexer.Implement.Index;
using Indexer.Implement.Storage;
using Newtonsoft.Json;
using SaciReferences.ConfigurationServices;

namespace DigitalStorage
{
    /// <summary>
    /// The storage's index side: each DSL has its own index, at indexLocationPath/guidDSL.
    /// </summary>
    class DigitalStorage : IDigitalStorage
    {
        string _pathIndex;

        public DigitalStorage()
        {
            // Read once per instance, so a changed setting needs a new DigitalStorage.
            _pathIndex = (string)new ConfigurationClient().GetValue("DigitalStorage", "AppSettings", "indexLocationPath");
        }

        public void IndexDirectory(Guid guidDSL, string directory)
        {
            using (IndexStorage storage = new IndexStorage(Path.Combine(_pathIndex, guidDSL.ToString())))
            using (DocumentIndexer indexer = new DocumentIndexer(storage))
            {
                foreach (string file in Directory.GetFiles(directory, "*.json"))
                {
                    indexer.AddDocument(JsonConvert.DeserializeObject<List<IndexTerm>>(File.ReadAllText(file)));
                }
            }
        }
    }
}
