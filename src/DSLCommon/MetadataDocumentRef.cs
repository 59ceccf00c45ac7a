namespace DSLCommon
{
    /// <summary>
    /// One reference of a document to another, as stored in its "DocumentReferences" term.
    /// </summary>
    public class MetadataDocumentRef
    {
        public MetadataDocumentRefApplicationType ApplicationType { get; set; }
    }

    public enum MetadataDocumentRefApplicationType
    {
        Invoice,
        ElectronicPayment,
        PurchaseOrder
    }
}
