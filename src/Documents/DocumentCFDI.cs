/*
 * Adapts a deserialized CFDI comprobante to Document. It accepts versions 3.2 and 3.3 and requires
 * the TimbreFiscalDigital UUID.
 */
using System;
using DSLCommon.CFDI;

namespace DigitalStorage.Documents
{
    /// <summary>
    /// A CFDI 3.2 or 3.3: each value is read under its 3.3 name, else under its 3.2 name.
    /// </summary>
    class DocumentCFDI : Document
    {
        Comprobante _comprobante;

        public DocumentCFDI(Guid guidDSL, Guid guidDocument, Comprobante comprobante, string timeZone)
            : base(guidDocument, new[] { "3.2", "3.3" }, true)
        {
            _comprobante = comprobante;
            // The capitalized 3.3 attribute wins when both are present: Version="3.3" with
            // version="3.2" validates as 3.3.
            _version = comprobante.Version ?? comprobante.version;
            _serie = comprobante.Serie ?? comprobante.serie;
            _folio = comprobante.Folio ?? comprobante.folio;
            _fecha = comprobante.Fecha ?? comprobante.fecha;
            _tipoComprobante = comprobante.TipoDeComprobante ?? comprobante.tipoDeComprobante;
            _total = comprobante.Total ?? comprobante.total;
            // An absent Emisor makes both lookups null.
            _emisorRfc = comprobante.Emisor?.Rfc ?? comprobante.Emisor?.rfc;
            _emisorNombre = comprobante.Emisor?.Nombre ?? comprobante.Emisor?.nombre;
            _receptorRfc = comprobante.Receptor?.Rfc ?? comprobante.Receptor?.rfc;
            _receptorNombre = comprobante.Receptor?.Nombre ?? comprobante.Receptor?.nombre;
            // A missing Complemento or TimbreFiscalDigital leaves this null, and validation then
            // fails with 12404.
            _uuid = comprobante.Complemento?.TimbreFiscalDigital?.UUID;
        }

        protected override void RemoveAddenda()
        {
            _comprobante.Addenda = null;
        }
    }
}
