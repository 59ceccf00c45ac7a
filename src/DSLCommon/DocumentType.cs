namespace DSLCommon
{
    /// <summary>
    /// The kinds of other documents.
    /// </summary>
    public enum DocumentType
    {
        Pdf,
        Word,
        Excel,
        Image,
        Other
    }
}
