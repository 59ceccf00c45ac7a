/*
 * The document kinds of an upload; Program parses one from its first argument.
 */
namespace DSLCommon
{
    public enum MetadataType
    {
        CFD,
        CFDI,
        CFDI33,
        OtherDocument
    }
}
