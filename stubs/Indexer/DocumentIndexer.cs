// Replacement of the indexer library's writer, on Lucene.Net: adds documents' terms to one index.
using System;
using System.Collections.Generic;
using System.Linq;
using Indexer.Implement.Storage;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;

namespace Indexer.Implement.Index
{
    public class DocumentIndexer : IDisposable
    {
        IndexWriter _writer;

        public DocumentIndexer(IndexStorage storage)
        {
            // Terms are stored as StringFields, which are never analyzed, so no analyzer is needed.
            _writer = new IndexWriter(storage.Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, null));
        }

        /// <summary>
        /// Stores each term that has a value, in order, in place of the document with the same
        /// "guid" term.
        /// </summary>
        public void AddDocument(List<IndexTerm> terms)
        {
            Document document = new Document();
            foreach (IndexTerm term in terms.Where(term => term.Value != null))
            {
                document.Add(new StringField(term.Name, term.Value, Field.Store.YES));
            }
            _writer.UpdateDocument(new Term("guid", terms.First(term => term.Name == "guid").Value), document);
        }

        /// <summary>
        /// Commits what was added, then closes the index.
        /// </summary>
        public void Dispose()
        {
            _writer.Commit();
            _writer.Dispose();
        }
    }
}
