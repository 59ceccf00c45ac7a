/*
 * XmlSerializer binding for a CFD 2.x comprobante in the cfd/2 namespace. Every value is kept as
 * the text of its attribute, so no number or date parsing can fail during deserialization.
 */
using System.Xml;
using System.Xml.Serialization;

namespace DSLCommon.CFD
{
    /// <summary>
    /// A CFD 2.0 or 2.2, with just what the storage reads of it.
    /// </summary>
    [XmlRoot(Namespace = "http://www.sat.gob.mx/cfd/2", IsNullable = false)]
    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/2")]
    public class Comprobante
    {
        /// <summary>
        /// Attributes are matched by their exact lower-case name with no namespace; one that is
        /// absent stays null.
        /// </summary>
        [XmlAttribute]
        public string version { get; set; }
        [XmlAttribute]
        public string serie { get; set; }
        [XmlAttribute]
        public string folio { get; set; }
        [XmlAttribute]
        public string fecha { get; set; }
        [XmlAttribute]
        public string tipoDeComprobante { get; set; }
        [XmlAttribute]
        public string total { get; set; }
        /// <summary>
        /// Child elements bind only when they are in the cfd/2 namespace; an absent Emisor or
        /// Receptor leaves the property null.
        /// </summary>
        public ComprobantePersona Emisor { get; set; }
        public ComprobantePersona Receptor { get; set; }
        public ComprobanteAddenda Addenda { get; set; }
    }

    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/2")]
    public class ComprobantePersona
    {
        [XmlAttribute]
        public string rfc { get; set; }
        [XmlAttribute]
        public string nombre { get; set; }
    }

    [XmlType(Namespace = "http://www.sat.gob.mx/cfd/2")]
    public class ComprobanteAddenda
    {
        /// <summary>
        /// Collects every child element of Addenda as raw XML, whatever its namespace.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }
}
