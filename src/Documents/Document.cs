using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DSLCommon;
using Indexer.Implement.Index;
using Newtonsoft.Json;

namespace DigitalStorage.Documents
{
    /// <summary>
    /// What the CFD and CFDI documents share: the comprobante's data as the subclass reads it, its
    /// validation and its metadata.
    /// </summary>
    abstract class Document
    {
        #region Variables
        Guid _guidDocument;
        string[] _versions;
        bool _requiresUuid;
        protected string _version;
        protected string _serie;
        protected string _folio;
        protected string _fecha;
        protected string _tipoComprobante;
        protected string _total;
        protected string _emisorRfc;
        protected string _emisorNombre;
        protected string _receptorRfc;
        protected string _receptorNombre;
        protected string _uuid;
        #endregion
        #region Constructor
        protected Document(Guid guidDocument, string[] versions, bool requiresUuid)
        {
            _guidDocument = guidDocument;
            _versions = versions;
            _requiresUuid = requiresUuid;
        }
        #endregion
        #region Methods
        protected abstract void RemoveAddenda();

        /// <summary>
        /// Throws ExceptionDSL with the code of the first check that fails: 12401 version, 12402
        /// RFC, 12403 date (missing, unreadable or later than now in timeZone), 12404 UUID. Then
        /// drops the Addenda.
        /// </summary>
        public void ValidateDocumentRemoveAddenda(string timeZone)
        {
            if (!_versions.Contains(_version))
            {
                throw new ExceptionDSL("Version not accepted: " + _version, "12401", null);
            }
            if (string.IsNullOrEmpty(_emisorRfc) || string.IsNullOrEmpty(_receptorRfc))
            {
                throw new ExceptionDSL("The emisor's or the receptor's RFC is missing", "12402", null);
            }
            DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, timeZone);
            DateTime? fecha = ParseFecha();
            if (fecha == null || fecha > now)
            {
                throw new ExceptionDSL("The date is missing, unreadable or later than now: " + _fecha, "12403", null);
            }
            if (_requiresUuid && string.IsNullOrEmpty(_uuid))
            {
                throw new ExceptionDSL("The TimbreFiscalDigital UUID is missing", "12404", null);
            }
            RemoveAddenda();
        }

        /// <summary>
        /// Writes path/guidDocument.json, the JSON array of the document's index terms.
        /// </summary>
        public void SetMetadata(string path, bool validated)
        {
            List<IndexTerm> terms = new List<IndexTerm>
            {
                new IndexTerm { Name = "guid", Value = _guidDocument.ToString() },
                new IndexTerm { Name = "fecha", Value = ParseFecha()?.Ticks.ToString(CultureInfo.InvariantCulture) },
                new IndexTerm { Name = "serie", Value = _serie },
                new IndexTerm { Name = "folio", Value = _folio },
                new IndexTerm { Name = "tipocomprobante", Value = _tipoComprobante },
                new IndexTerm { Name = "total", Value = _total },
                new IndexTerm { Name = "emisor rfc", Value = _emisorRfc },
                new IndexTerm { Name = "emisor nombre", Value = _emisorNombre },
                new IndexTerm { Name = "receptor rfc", Value = _receptorRfc },
                new IndexTerm { Name = "receptor nombre", Value = _receptorNombre },
                new IndexTerm { Name = "uuid", Value = _uuid },
                new IndexTerm { Name = "estado validacion", Value = validated ? "OK" : "Error" }
            };
            File.WriteAllText(Path.Combine(path, _guidDocument + ".json"), JsonConvert.SerializeObject(terms));
        }

        /// <summary>
        /// The comprobante's date as written, with no offset; null when it is missing or unreadable.
        /// </summary>
        DateTime? ParseFecha()
        {
            return DateTime.TryParseExact(_fecha, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha) ? fecha : null;
        }
        #endregion
    }
}
