/*
 * XmlSerializer binding for a CFDI comprobante in the cfd/3 namespace. XML names are
 * case-sensitive, so each pair such as version and Version binds two distinct attributes. Only the
 * spelling the document actually uses gets a value, and DocumentCFDI chooses between the two. All
 * values stay as text.
 */
using System.Xml;
using System.Xml.Serialization;

namespace DSLCommon.CFDI
{
    /// <summary>
    /// A CFDI 3.2 or 3.3, with just what the storage reads of it. Version 3.2 names its attributes
    /// in lower case and 3.3 capitalizes them, so each is bound under both names.
    /// </summary>
    [XmlRoot(Namespace = "http://www.sat.gob.mx/cfd/3", IsNullable = false)]
    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/3")]
    public class Comprobante
    {
        /// <summary>
        /// Both are null when the document has neither attribute, which later fails the version
        /// check with 12401.
        /// </summary>
        [XmlAttribute]
        public string version { get; set; }
        [XmlAttribute]
        public string Version { get; set; }
        [XmlAttribute]
        public string serie { get; set; }
        [XmlAttribute]
        public string Serie { get; set; }
        [XmlAttribute]
        public string folio { get; set; }
        [XmlAttribute]
        public string Folio { get; set; }
        [XmlAttribute]
        public string fecha { get; set; }
        [XmlAttribute]
        public string Fecha { get; set; }
        [XmlAttribute]
        public string tipoDeComprobante { get; set; }
        [XmlAttribute]
        public string TipoDeComprobante { get; set; }
        [XmlAttribute]
        public string total { get; set; }
        [XmlAttribute]
        public string Total { get; set; }
        public ComprobantePersona Emisor { get; set; }
        public ComprobantePersona Receptor { get; set; }
        /// <summary>
        /// Only the TimbreFiscalDigital child of Complemento is bound; the serializer skips any
        /// other complement element.
        /// </summary>
        public ComprobanteComplemento Complemento { get; set; }
        public ComprobanteAddenda Addenda { get; set; }
    }

    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/3")]
    public class ComprobantePersona
    {
        [XmlAttribute]
        public string rfc { get; set; }
        [XmlAttribute]
        public string Rfc { get; set; }
        [XmlAttribute]
        public string nombre { get; set; }
        [XmlAttribute]
        public string Nombre { get; set; }
    }

    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/3")]
    public class ComprobanteComplemento
    {
        /// <summary>
        /// Matched only in the TimbreFiscalDigital namespace, not in cfd/3, so a stamp written in
        /// the wrong namespace leaves this null.
        /// </summary>
        [XmlElement(Namespace = "http://www.sat.gob.mx/TimbreFiscalDigital")]
        public TimbreFiscalDigital TimbreFiscalDigital { get; set; }
    }

    [XmlType(Namespace = "http://www.sat.gob.mx/TimbreFiscalDigital")]
    public class TimbreFiscalDigital
    {
        /// <summary>
        /// Bound under one capitalized name, which serves both 3.2 and 3.3.
        /// </summary>
        [XmlAttribute]
        public string UUID { get; set; }
    }

    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/3")]
    public class ComprobanteAddenda
    {
        /// <summary>
        /// Collects every child element of Addenda as raw XML, whatever its namespace.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }
}
