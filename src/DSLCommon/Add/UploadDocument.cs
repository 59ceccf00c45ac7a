namespace DSLCommon.Add
{
    public class UploadDocument
    {
        public string fileName { get; set; }
        public MetadataType type { get; set; }
        public string guidDocument { get; set; }
        /// <summary>
        /// The XML text of the uploaded file.
        /// </summary>
        public string fileDecompressed { get; set; }
    }
}
