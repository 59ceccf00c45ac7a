namespace DSLCommon
{
    /// <summary>
    /// The listings that ViewerProvider builds. CFD comes first, so it is the default.
    /// </summary>
    public enum ViewType
    {
        CFD,
        CFDI,
        OtherDocument,
        Nomina,
        RetencionINE,
        CompPagoNodoRet10,
        DContaBan,
        Pagos,
        Pagos10
    }
}
