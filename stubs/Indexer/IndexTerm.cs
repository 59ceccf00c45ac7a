// Replacement of the indexer library's term: one name/value pair of a document's index entry.
namespace Indexer.Implement.Index
{
    public class IndexTerm
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
