/*
 * Adapts a deserialized CFD 2.x comprobante to Document. It accepts versions 2.0 and 2.2 and
 * requires no UUID, so _uuid stays null.
 */
using System;
using DSLCommon.CFD;

namespace DigitalStorage.Documents
{
    class DocumentCFD : Document
    {
        Comprobante _comprobante;

        public DocumentCFD(Guid guidDSL, Guid guidDocument, Comprobante comprobante, string timeZone)
            : base(guidDocument, new[] { "2.0", "2.2" }, false)
        {
            _comprobante = comprobante;
            _version = comprobante.version;
            _serie = comprobante.serie;
            _folio = comprobante.folio;
            _fecha = comprobante.fecha;
            _tipoComprobante = comprobante.tipoDeComprobante;
            _total = comprobante.total;
            // A missing Emisor or Receptor element leaves its RFC null, which validation rejects
            // with 12402.
            _emisorRfc = comprobante.Emisor?.rfc;
            _emisorNombre = comprobante.Emisor?.nombre;
            _receptorRfc = comprobante.Receptor?.rfc;
            _receptorNombre = comprobante.Receptor?.nombre;
        }

        protected override void RemoveAddenda()
        {
            _comprobante.Addenda = null;
        }
    }
}
