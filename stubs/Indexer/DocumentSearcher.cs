// Replacement of the indexer library's search, on Lucene.Net: reads the documents of one index.
using System.Collections.Generic;
using System.Linq;
using Indexer.Implement.Index;
using Indexer.Implement.Storage;
using Lucene.Net.Index;
using Lucene.Net.Util;
using Newtonsoft.Json;

namespace Indexer.Implement.Search
{
    public static class DocumentSearcher
    {
        /// <summary>
        /// Every document of the index, in the order it was added, as the JSON array of its
        /// terms; none when nothing was indexed there yet.
        /// </summary>
        public static List<string> GetAllDocuments(IndexStorage storage)
        {
            List<string> documents = new List<string>();
            if (!DirectoryReader.IndexExists(storage.Directory))
            {
                return documents;
            }
            using (DirectoryReader reader = DirectoryReader.Open(storage.Directory))
            {
                IBits liveDocs = MultiFields.GetLiveDocs(reader);
                for (int i = 0; i < reader.MaxDoc; i++)
                {
                    if (liveDocs == null || liveDocs.Get(i))
                    {
                        documents.Add(JsonConvert.SerializeObject(reader.Document(i).Fields.Select(field => new IndexTerm { Name = field.Name, Value = field.GetStringValue() })));
                    }
                }
            }
            return documents;
        }
    }
}
