/*
 * Row classes of the document listings. All of them share a document guid, a date and a remark
 * from PVResult. Each subclass carries the columns of one family of views, so callers cast a
 * PVResult to the class that matches the view they asked for, as the listing tests do.
 */
using System;

namespace DSLCommon
{
    /// <summary>
    /// One listing row; ViewerProvider picks the row class by view type.
    /// </summary>
    public abstract class PVResult
    {
        /// <summary>
        /// From the entry's "guid" term, the key by which DocumentIndexer replaces an earlier
        /// entry.
        /// </summary>
        public string GuidDocument { get; set; }
        /// <summary>
        /// The tests fill this from tick counts in the "fecha", "timeStamp" or "EmisionDate" term,
        /// depending on the view.
        /// </summary>
        public DateTime Fecha { get; set; }
        /// <summary>
        /// Filled from the "observaciones" term in the other-documents test.
        /// </summary>
        public string Observaciones { get; set; }
    }

    /// <summary>
    /// The row of the CFD and CFDI invoice listings.
    /// </summary>
    public class PVAlmacenados : PVResult
    {
        public string Serie { get; set; }
        public string Folio { get; set; }
        public string TipoComprobante { get; set; }
        /// <summary>
        /// Signed by tipocomprobante: in the CFD view a total of 150 with "egreso" or "E" lists as
        /// -150.
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// The receptor's in the CFD view and the emisor's in the CFDI view, per the tests.
        /// </summary>
        public string RazonSocial { get; set; }
        public string RFC { get; set; }
        public string UUID { get; set; }
        public string EstatusDoc { get; set; }
        public string Referencia { get; set; }
        public string EstadoPagado { get; set; }
        public string Responsable { get; set; }
        /// <summary>
        /// In the CFDI view an "OK" estado validacion lists as Válido; the CFD view leaves it null.
        /// </summary>
        public string ValidationStatus { get; set; }
        public string Proceso { get; set; }
        /// <summary>
        /// In the CFDI test an Invoice reference sets Asociacion1 and a PurchaseOrder reference
        /// sets Asociacion3, while an empty DocumentReferences term leaves all three false.
        /// </summary>
        public bool Asociacion1 { get; set; }
        public bool Asociacion2 { get; set; }
        public bool Asociacion3 { get; set; }
    }

    public class PVOthers : PVResult
    {
        public string Nombre { get; set; }
        public string Tipo { get; set; }
        public string Referencia { get; set; }
        public string Responsable { get; set; }
        public string Proceso { get; set; }
    }

    public class PVReciboNomina : PVResult
    {
        public decimal Total { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Descuento { get; set; }
        /// <summary>
        /// From the "Nom Retencion" term; 50.5 lists as 50.5m.
        /// </summary>
        public decimal TotalImpuestosRetenidos { get; set; }
        public string UUID { get; set; }
        public string EstatusDoc { get; set; }
        /// <summary>
        /// The receptor nombre of the payroll receipt.
        /// </summary>
        public string NombreEmpleado { get; set; }
        public string RFC { get; set; }
        /// <summary>
        /// From "Nom FechaPago" ticks; a negative count makes the whole listing call throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime FechaPago { get; set; }
        public DateTime FechaInicialPago { get; set; }
        public DateTime FechaFinalPago { get; set; }
        public string Departamento { get; set; }
        public string NumEmpleado { get; set; }
        public string NumSeguridadSocial { get; set; }
        public string RegistroPatronal { get; set; }
        /// <summary>
        /// Codes become labels, for example 01 gives Diario, 04 gives Quincenal and 99 gives Otra
        /// Periodicidad; "1" stays as written.
        /// </summary>
        public string PeriodicidadPago { get; set; }
        public string Periodo { get; set; }
        public string Ejercicio { get; set; }
        public string NetoRecibo { get; set; }
        /// <summary>
        /// An Invoice reference sets Asociacion1 and leaves Asociacion2 false in the payroll test.
        /// </summary>
        public bool Asociacion1 { get; set; }
        public bool Asociacion2 { get; set; }
    }

    /// <summary>
    /// The row of the two withholding listings.
    /// </summary>
    public class PVRetenciones : PVResult
    {
        /// <summary>
        /// Read from "folioStr"; the "folio" term is ignored in this view.
        /// </summary>
        public string Folio { get; set; }
        /// <summary>
        /// The emisor's in RetencionINE and the receptor's in CompPagoNodoRet10.
        /// </summary>
        public string RFC { get; set; }
        public string RazonSocial { get; set; }
        /// <summary>
        /// Not signed: total 300 with an egreso tipocomprobante still lists 300.
        /// </summary>
        public decimal Total { get; set; }
        public string Responsable { get; set; }
        /// <summary>
        /// From the "ClaveDescripcion" term.
        /// </summary>
        public string TipoComplemento { get; set; }
        public string Referencia { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// Válido for "OK" in RetencionINE; null in CompPagoNodoRet10.
        /// </summary>
        public string ValidationStatus { get; set; }
        public string EstadoPagado { get; set; }
        public bool Asociacion1 { get; set; }
        public bool Asociacion2 { get; set; }
    }

    /// <summary>
    /// The row of the accounting and bank documents listing.
    /// </summary>
    public class PVDoctosContaBan : PVResult
    {
        /// <summary>
        /// From the "type" term; PeriodoDescripcion comes from "periodoDesc" and NoOperacion from
        /// "noOperacion".
        /// </summary>
        public string Tipo { get; set; }
        public string Anio { get; set; }
        public string Mes { get; set; }
        public string PeriodoDescripcion { get; set; }
        public string NoOperacion { get; set; }
        public string GuidAcuseXML { get; set; }
        public string GuidAcusePDF { get; set; }
        public string Referencia { get; set; }
        public string EstatusDoc { get; set; }
    }

    /// <summary>
    /// The row of the two payment listings.
    /// </summary>
    public class PVPayments : PVResult
    {
        /// <summary>
        /// The emisor's in Pagos and the receptor's in Pagos10.
        /// </summary>
        public string RFC { get; set; }
        public string RazonSocial { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        /// <summary>
        /// From "monedap"; FormaPago comes from "formadepagop".
        /// </summary>
        public string Moneda { get; set; }
        public string FormaPago { get; set; }
        public string TipoCambio { get; set; }
        /// <summary>
        /// Signed in Pagos, where "egreso" gives -150, but an "E" in Pagos10 keeps 150.
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// From the "monto" term, apart from total: a total of 0 with monto 1500.25 lists Monto
        /// 1500.25.
        /// </summary>
        public decimal Monto { get; set; }
        public string RfcEmisorCtaOrd { get; set; }
        public string CtaOrdenante { get; set; }
        public string RfcEmisorCtaBen { get; set; }
        public string CtaBeneficiario { get; set; }
        public string UUID { get; set; }
        public string NumOperacion { get; set; }
        public string EstatusDoc { get; set; }
        public string ValidationStatus { get; set; }
        public string Referencia { get; set; }
        /// <summary>
        /// An ElectronicPayment reference leaves this false in the Pagos test.
        /// </summary>
        public bool Asociacion1 { get; set; }
    }
}
