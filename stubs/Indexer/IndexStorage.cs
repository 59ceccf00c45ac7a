// Replacement of the indexer library's storage, on Lucene.Net: the folder of one index.
using System;
using Lucene.Net.Store;

namespace Indexer.Implement.Storage
{
    public class IndexStorage : IDisposable
    {
        /// <summary>
        /// Opens the index folder at path; the folder is created when the index is first written.
        /// </summary>
        public IndexStorage(string path)
        {
            Directory = FSDirectory.Open(path);
        }

        public Directory Directory { get; }

        public void Dispose()
        {
            Directory.Dispose();
        }
    }
}
