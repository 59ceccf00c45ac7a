/*
 * Turns stored index entries into typed view rows, and feeds uploaded fiscal documents into the
 * index. GetHeaderFromDocuments deserializes each JSON entry into a list of name/value terms. It
 * asks FactoryResult for an empty row of the class that fits the view type fixed at construction,
 * then lets ProcessTerms copy each recognized term into that row by casting to the same class.
 * ProcessDocuments works the other way: it validates each upload, writes its metadata into a fresh
 * temporary folder kept in _tempDirectory, indexes that folder in one call and returns one status
 * line per upload. periodicidadPagoDesc turns payroll pay-frequency codes into readable labels for
 * the payroll rows.
 */
using System;
using Indexer.Implement.Storage;
using Indexer.Implement.Index;
using DSLCommon;
using DSLCommon.Add;
using System.ServiceModel;
using SaciReferences.ConfigurationServices;
using System.Collections.Generic;
using Indexer.Implement.Search;
using DigitalStorage.Documents;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using Newtonsoft.Json;
using SaciEntities.Sessions.Etc;

namespace DigitalStorage
{
    /// <summary>
    /// Each instance holds one view type, so it builds rows of a single kind; reading another kind
    /// of document needs another instance built with that ViewType.
    /// </summary>
    class ViewerProvider
    {
        #region Variables
        /// <summary>
        /// Filled in both constructors from the indexLocationPath key of the DigitalStorage
        /// AppSettings section through the configuration client.
        /// </summary>
        string _pathIndex;
        /// <summary>
        /// Set by every ProcessDocuments call to the folder that call created; two calls running at
        /// once on one instance would share this field, and the later one replaces the path.
        /// </summary>
        string _tempDirectory;
        /// <summary>
        /// Configuration client created by each constructor and used there to read the index
        /// location.
        /// </summary>
        ConfigurationClient _config;
        /// <summary>
        /// Picks both the row class FactoryResult builds and the term table ProcessTerms applies;
        /// the parameterless constructor leaves it at the enum's default value, so that constructor
        /// suits callers that only use ProcessDocuments.
        /// </summary>
        ViewType _viewType;
        #endregion
        #region Constructor
        /// <summary>
        /// Reads only the index location; the view type stays at its default, which decides what
        /// GetHeaderFromDocuments would build if it were called on this instance.
        /// </summary>
        public ViewerProvider()
        {
            _config = new ConfigurationClient();
            _pathIndex = (string)_config.GetValue("DigitalStorage", "AppSettings", "indexLocationPath");
        }
        /// <summary>
        /// Fixes the view type for the life of the instance before reading the index location, so
        /// every later GetHeaderFromDocuments call builds rows of this kind.
        /// </summary>
        public ViewerProvider(ViewType viewType)
        {
            _config = new ConfigurationClient();
            _viewType = viewType;
            _pathIndex = (string)_config.GetValue("DigitalStorage", "AppSettings", "indexLocationPath");
        }
        #endregion
        #region Methods
        /// <summary>
        /// Builds one row per index entry, in input order, each entry being a JSON array of index
        /// terms; an empty input list gives an empty result. Malformed JSON, or a term value that
        /// cannot be converted, throws out of the method, and rows built for earlier entries are
        /// not returned.
        /// </summary>
        internal List<PVResult> GetHeaderFromDocuments(List<string> indexTerms)
        {
            List<PVResult> listPvs = new List<PVResult>();

            try
            {
                foreach (string indexEntry in indexTerms)
                {
                    // If an entry's JSON is not an array of terms, the deserializer throws here
                    // and the whole call ends.
                    List<IndexTerm> listIndexTerms = JsonConvert.DeserializeObject<List<IndexTerm>>(indexEntry);
                    // A fresh row for every entry, so values set from one entry never carry over
                    // into the next.
                    var result = FactoryResult();
                    // Passes _viewType, the same value FactoryResult switched on, which keeps the
                    // casts inside ProcessTerms matching the class of the row just created.
                    ProcessTerms(listIndexTerms, ref result, _viewType);
                    listPvs.Add(result);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return listPvs;

        }

        /// <summary>
        /// Maps the view type to a row class: CFD and CFDI share PVAlmacenados, RetencionINE and
        /// CompPagoNodoRet10 share PVRetenciones, and Pagos and Pagos10 share PVPayments, while
        /// OtherDocument, Nomina and DContaBan each have their own. A view type with no case here
        /// returns null.
        /// </summary>
        private PVResult FactoryResult()
        {
            PVResult pvResult = null;
            switch (_viewType)
            {
                case ViewType.CFD:
                    pvResult = new PVAlmacenados();
                    break;
                case ViewType.CFDI:
                    pvResult = new PVAlmacenados();
                    break;
                case ViewType.OtherDocument:
                    pvResult = new PVOthers();
                    break;

                case ViewType.Nomina:
                    pvResult = new PVReciboNomina();
                    break;

                case ViewType.RetencionINE:
                    pvResult = new PVRetenciones();
                    break;

                case ViewType.CompPagoNodoRet10:
                    pvResult = new PVRetenciones();
                    break;

                case ViewType.DContaBan:
                    pvResult = new PVDoctosContaBan();
                    break;

                case ViewType.Pagos:
                    pvResult = new PVPayments();
                    break;

                case ViewType.Pagos10:
                    pvResult = new PVPayments();
                    break;
            }
            return pvResult;
        }

        /// <summary>
        /// Goes through the terms once and, for each name the view type knows, writes the value
        /// into the matching property; names not listed are skipped, and when a name repeats the
        /// last value wins. Every cast assumes result was built by FactoryResult for this same
        /// viewType, and a row of another class throws InvalidCastException. The date cases throw
        /// on non-numeric text, which ends the whole call.
        /// </summary>
        private void ProcessTerms(List<IndexTerm> listIndexTerms, ref PVResult result, ViewType viewType)
        {
            // Term order matters only where a name repeats; the sign of a total is found by a
            // separate search over the whole list, so it does not depend on where tipocomprobante
            // appears.
            foreach (IndexTerm term in listIndexTerms)
            {
                // The view type is checked per term; the term is then matched by exact,
                // case-sensitive name inside that view type's table.
                switch (viewType)
                {
                    case ViewType.CFD:
                        // CFD table: the party name and RFC come from the receptor terms, unlike
                        // CFDI, which uses the emisor terms.
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVAlmacenados)result).GuidDocument = term.Value;
                                break;

                            // The stored date is a tick count, parsed as Int64 and passed to
                            // DateTime as ticks; a null value converts to 0 and gives
                            // DateTime.MinValue, while non-numeric text throws FormatException.
                            case "fecha":
                                ((PVAlmacenados)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "serie":
                                ((PVAlmacenados)result).Serie = term.Value;
                                break;

                            case "folio":
                                ((PVAlmacenados)result).Folio = term.Value;
                                break;

                            case "tipocomprobante":
                                ((PVAlmacenados)result).TipoComprobante = term.Value;
                                break;

                            case "total":
                                // Invariant culture with NumberStyles.Number reads "1,234.50" as
                                // 1234.50; text that does not parse leaves totalConvert at 0, so
                                // the row's total becomes 0 rather than failing.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);

                                try
                                {
                                    // The sign comes from the tipocomprobante term found anywhere
                                    // in the list. "egreso" or "E" store the negated amount, so
                                    // "150.00" with "E" becomes -150.00, and any other value, null
                                    // included, keeps it positive. With no tipocomprobante term
                                    // First throws, and the catch stores the positive amount.
                                    if (listIndexTerms.First(otherTerm => otherTerm.Name == "tipocomprobante").Value != "egreso")
                                    {
                                        if (listIndexTerms.First(otherTerm => otherTerm.Name == "tipocomprobante").Value != "E") {
                                            ((PVAlmacenados)result).Total = totalConvert;
                                        }
                                        else
                                        {
                                            ((PVAlmacenados)result).Total = decimal.Zero - totalConvert;
                                        }
                                    }
                                    else
                                    {
                                        ((PVAlmacenados)result).Total = decimal.Zero - totalConvert;
                                    }
                                }
                                catch
                                {
                                    ((PVAlmacenados)result).Total = totalConvert;
                                }
                                break;

                            // CFD rows show the receiver in RazonSocial and RFC.
                            case "receptor nombre":
                                ((PVAlmacenados)result).RazonSocial = term.Value;
                                break;

                            case "receptor rfc":
                                ((PVAlmacenados)result).RFC = term.Value;
                                break;

                            // UUID, status, reference, notes and paid state are copied as raw text
                            // with no checks, so null values are stored as null.
                            case "uuid":
                                ((PVAlmacenados)result).UUID = term.Value;
                                break;
                            case "appStatus":
                                ((PVAlmacenados)result).EstatusDoc = term.Value;
                                break;
                            case "referencia":
                                ((PVAlmacenados)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVAlmacenados)result).Observaciones = term.Value;
                                break;
                            case "appNoPaymentStatus":
                                ((PVAlmacenados)result).EstadoPagado = term.Value;
                                break;
                            // The value is a JSON list of document references; each kind found
                            // sets a flag: purchase order sets Asociacion3, invoice sets
                            // Asociacion1, electronic payment sets Asociacion2. Flags are only
                            // ever set, never cleared, so several references add up, and other
                            // kinds change nothing. Null or empty text skips the parsing.
                            case "DocumentReferences":
                                {
                                    string documentRef = term.Value;
                                    if (documentRef != null && documentRef.Length > 0)
                                    {
                                        var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                        foreach (MetadataDocumentRef itmDocRef in docRefs)
                                        {
                                            switch (itmDocRef.ApplicationType)
                                            {
                                                case MetadataDocumentRefApplicationType.PurchaseOrder:
                                                    ((PVAlmacenados)result).Asociacion3 = true;
                                                    break;
                                                case MetadataDocumentRefApplicationType.Invoice:
                                                    ((PVAlmacenados)result).Asociacion1 = true;
                                                    break;
                                                case MetadataDocumentRefApplicationType.ElectronicPayment:
                                                    ((PVAlmacenados)result).Asociacion2 = true;
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                }

                        }
                        break;
                    // CFDI table: the same fields as CFD, except that the party name and RFC come
                    // from the emisor terms, plus usuarioresponsable, estado validacion and
                    // proceso.
                    case ViewType.CFDI:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVAlmacenados)result).GuidDocument = term.Value;
                                break;

                            case "fecha":
                                ((PVAlmacenados)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "serie":
                                ((PVAlmacenados)result).Serie = term.Value;
                                break;

                            case "folio":
                                ((PVAlmacenados)result).Folio = term.Value;
                                break;

                            case "tipocomprobante":
                                ((PVAlmacenados)result).TipoComprobante = term.Value;
                                break;

                            case "total":
                                // Same parsing as the CFD total: a value that does not parse
                                // becomes 0 before the sign rule is applied.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);
                                try
                                {
                                    // Same sign rule as CFD: "egreso" or "E" negate the amount,
                                    // and a missing tipocomprobante keeps it positive through the
                                    // catch.
                                    if (listIndexTerms.First(otherTerm => otherTerm.Name == "tipocomprobante").Value != "egreso")
                                    {
                                        if (listIndexTerms.First(otherTerm => otherTerm.Name == "tipocomprobante").Value != "E") {
                                            ((PVAlmacenados)result).Total = totalConvert;
                                        }
                                        else
                                        {
                                            ((PVAlmacenados)result).Total = decimal.Zero - totalConvert;
                                        }
                                    }
                                    else
                                    {
                                        ((PVAlmacenados)result).Total = decimal.Zero - totalConvert;
                                    }
                                }
                                catch
                                {
                                    ((PVAlmacenados)result).Total = totalConvert;
                                }
                                break;

                            // CFDI rows show the issuer in RazonSocial and RFC, so the same
                            // properties hold the other party when compared with CFD rows.
                            case "emisor nombre":
                                ((PVAlmacenados)result).RazonSocial = term.Value;
                                break;

                            case "emisor rfc":
                                ((PVAlmacenados)result).RFC = term.Value;
                                break;

                            case "uuid":
                                ((PVAlmacenados)result).UUID = term.Value;
                                break;
                            case "appStatus":
                                ((PVAlmacenados)result).EstatusDoc = term.Value;
                                break;
                            case "referencia":
                                ((PVAlmacenados)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVAlmacenados)result).Observaciones = term.Value;
                                break;
                            case "usuarioresponsable":
                                ((PVAlmacenados)result).Responsable = term.Value;
                                break;
                            case "estado validacion":
                                // Null or empty leaves ValidationStatus as it was; "OK" gives
                                // "Válido" and any other text gives "Inválido", so a lower-case
                                // "ok" counts as invalid.
                                if (term.Value != "" && term.Value != null)
                                {
                                    ((PVAlmacenados)result).ValidationStatus = term.Value == "OK" ? "Válido" : "Inválido";
                                }
                                break;
                            case "appNoPaymentStatus":
                                ((PVAlmacenados)result).EstadoPagado = term.Value;
                                break;
                            // Same reference handling as CFD: each of the three known reference
                            // kinds sets its own flag and nothing clears them.
                            case "DocumentReferences":
                                {
                                    string documentRef = term.Value;
                                    if (documentRef != null && documentRef.Length > 0)
                                    {
                                        var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                        foreach (MetadataDocumentRef itmDocRef in docRefs)
                                        {
                                            switch (itmDocRef.ApplicationType)
                                            {
                                                case MetadataDocumentRefApplicationType.PurchaseOrder:
                                                    ((PVAlmacenados)result).Asociacion3 = true;
                                                    break;
                                                case MetadataDocumentRefApplicationType.Invoice:
                                                    ((PVAlmacenados)result).Asociacion1 = true;
                                                    break;
                                                case MetadataDocumentRefApplicationType.ElectronicPayment:
                                                    ((PVAlmacenados)result).Asociacion2 = true;
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "proceso":
                                ((PVAlmacenados)result).Proceso = term.Value;
                                break;
                        }
                        break;
                    // OtherDocument table: the date comes from timeStamp rather than fecha, and
                    // the name shown comes from archivo origen.
                    case ViewType.OtherDocument:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVOthers)result).GuidDocument = term.Value;
                                break;

                            // Same tick conversion as fecha in the other tables, so null gives
                            // DateTime.MinValue and non-numeric text throws.
                            case "timeStamp":
                                ((PVOthers)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "archivo origen":
                                ((PVOthers)result).Nombre = term.Value;
                                break;

                            case "documentType":
                                // Null becomes empty text because Enum.IsDefined throws on a null
                                // value; the text must match a DocumentType member name exactly,
                                // case included, or Tipo stays unset.
                                var valor = term.Value != null ? term.Value : "";
                                if (Enum.IsDefined(typeof(DocumentType), valor))
                                {
                                    ((PVOthers)result).Tipo = valor;
                                }
                                break;
                            case "referencia":
                                ((PVOthers)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVOthers)result).Observaciones = term.Value;
                                break;
                            case "usuarioresponsable":
                                ((PVOthers)result).Responsable = term.Value;
                                break;
                            case "proceso":
                                ((PVOthers)result).Proceso = term.Value;
                                break;
                        }
                        break;
                    // Payroll table: the receiver becomes the employee; total, subtotal, discount
                    // and withheld tax are parsed like the CFD total but never negated, and the
                    // three payment dates use the same tick conversion as fecha.
                    case ViewType.Nomina:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVReciboNomina)result).GuidDocument = term.Value;
                                break;

                            case "fecha":
                                ((PVReciboNomina)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "total":
                                // A payroll total that does not parse is stored as 0; there is no
                                // sign rule here.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);
                                ((PVReciboNomina)result).Total = totalConvert;
                                break;

                            case "Nom SubTotal":
                                // SubTotal and Descuento follow the same invariant-culture
                                // parsing, each falling back to 0.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal subtotalConvert);
                                ((PVReciboNomina)result).SubTotal = subtotalConvert;
                                break;

                            case "Nom Descuento":
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal descuentoConvert);
                                ((PVReciboNomina)result).Descuento = descuentoConvert;
                                break;

                            case "uuid":
                                ((PVReciboNomina)result).UUID = term.Value;
                                break;
                            case "appStatus":
                                ((PVReciboNomina)result).EstatusDoc = term.Value;
                                break;

                            case "receptor nombre":
                                ((PVReciboNomina)result).NombreEmpleado = term.Value;
                                break;

                            case "receptor rfc":
                                ((PVReciboNomina)result).RFC = term.Value;
                                break;

                            // FechaPago, FechaInicialPago and FechaFinalPago all read tick counts,
                            // so a null value gives DateTime.MinValue.
                            case "Nom FechaPago":
                                ((PVReciboNomina)result).FechaPago = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "Nom FechaInicialPago":
                                ((PVReciboNomina)result).FechaInicialPago = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "Nom FechaFinalPago":
                                ((PVReciboNomina)result).FechaFinalPago = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            // Payroll rows track only invoice and electronic-payment references; a
                            // purchase-order reference sets no flag here.
                            case "DocumentReferences":
                                string documentRef = term.Value;

                                if (documentRef != null && documentRef.Length > 0)
                                {
                                    var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                    foreach (MetadataDocumentRef itmDocRef in docRefs)
                                    {
                                        switch (itmDocRef.ApplicationType)
                                        {
                                            case MetadataDocumentRefApplicationType.Invoice:
                                                ((PVReciboNomina)result).Asociacion1 = true;
                                                break;
                                            case MetadataDocumentRefApplicationType.ElectronicPayment:
                                                ((PVReciboNomina)result).Asociacion2 = true;
                                                break;
                                        }
                                    }
                                }
                                break;

                            case "Nom Departamento":
                                ((PVReciboNomina)result).Departamento = term.Value;
                                break;
                            case "Nom NumEmpleado":
                                ((PVReciboNomina)result).NumEmpleado = term.Value;
                                break;
                            case "Nom NumSeguridadSocial":
                                ((PVReciboNomina)result).NumSeguridadSocial = term.Value;
                                break;

                            case "Nom RegistroPatronal":
                                ((PVReciboNomina)result).RegistroPatronal = term.Value;
                                break;
                            case "Nom PeriodicidadPago":
                                ((PVReciboNomina)result).PeriodicidadPago = periodicidadPagoDesc(term.Value);
                                break;
                            case "observaciones":
                                ((PVReciboNomina)result).Observaciones = term.Value;
                                break;
                            case "Nom Periodo":
                                ((PVReciboNomina)result).Periodo = term.Value;
                                break;
                            case "Nom Ejercicio":
                                ((PVReciboNomina)result).Ejercicio = term.Value;
                                break;
                            // NetoRecibo is kept as text, unlike the parsed amounts beside it, so
                            // no number formatting is applied.
                            case "Nom NetoRecibo":
                                ((PVReciboNomina)result).NetoRecibo = term.Value;
                                break;

                            case "Nom Retencion":
                                // The withheld amount fills TotalImpuestosRetenidos, with 0 when
                                // the text does not parse.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal retencionConvert);
                                ((PVReciboNomina)result).TotalImpuestosRetenidos = retencionConvert;
                                break;
                        }
                        break;
                    // RetencionINE table: the folio comes from folioStr, the party from the emisor
                    // terms, and ClaveDescripcion fills TipoComplemento; total is stored as
                    // parsed, with no sign rule.
                    case ViewType.RetencionINE:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVRetenciones)result).GuidDocument = term.Value;
                                break;

                            case "fecha":
                                ((PVRetenciones)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "folioStr":
                                ((PVRetenciones)result).Folio = term.Value;
                                break;

                            case "emisor rfc":
                                ((PVRetenciones)result).RFC = term.Value;
                                break;

                            case "emisor nombre":
                                ((PVRetenciones)result).RazonSocial = term.Value;
                                break;

                            case "total":
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);
                                ((PVRetenciones)result).Total = totalConvert;
                                break;
                            case "usuarioresponsable":
                                ((PVRetenciones)result).Responsable = term.Value;
                                break;
                            case "ClaveDescripcion":
                                ((PVRetenciones)result).TipoComplemento = term.Value;
                                break;
                            case "referencia":
                                ((PVRetenciones)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVRetenciones)result).Observaciones = term.Value;
                                break;

                            // Withholding rows track invoice and electronic-payment references
                            // only.
                            case "DocumentReferences":
                                string documentRef = term.Value;

                                if (documentRef != null && documentRef.Length > 0)
                                {
                                    var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                    foreach (MetadataDocumentRef itmDocRef in docRefs)
                                    {
                                        switch (itmDocRef.ApplicationType)
                                        {
                                            case MetadataDocumentRefApplicationType.Invoice:
                                                ((PVRetenciones)result).Asociacion1 = true;
                                                break;
                                            case MetadataDocumentRefApplicationType.ElectronicPayment:
                                                ((PVRetenciones)result).Asociacion2 = true;
                                                break;
                                        }
                                    }
                                }
                                break;

                            case "uuid":
                                ((PVRetenciones)result).UUID = term.Value;
                                break;

                            // Same validation mapping as CFDI: "OK" becomes "Válido", other
                            // non-empty text "Inválido", and empty or null is ignored.
                            case "estado validacion":
                                if (term.Value != "" && term.Value != null)
                                {
                                    ((PVRetenciones)result).ValidationStatus = term.Value == "OK" ? "Válido" : "Inválido";
                                }
                                break;
                            case "appNoPaymentStatus":
                                ((PVRetenciones)result).EstadoPagado = term.Value;
                                break;
                        }
                        break;
                    // CompPagoNodoRet10 table: the same fields as RetencionINE, but the party
                    // comes from the receptor terms and there is no estado validacion case.
                    case ViewType.CompPagoNodoRet10:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVRetenciones)result).GuidDocument = term.Value;
                                break;

                            case "fecha":
                                ((PVRetenciones)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "folioStr":
                                ((PVRetenciones)result).Folio = term.Value;
                                break;

                            case "receptor rfc":
                                ((PVRetenciones)result).RFC = term.Value;
                                break;

                            case "receptor nombre":
                                ((PVRetenciones)result).RazonSocial = term.Value;
                                break;

                            case "total":
                                // Stored as parsed, with 0 for text that does not parse and no
                                // sign rule.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);
                                ((PVRetenciones)result).Total = totalConvert;
                                break;
                            case "usuarioresponsable":
                                ((PVRetenciones)result).Responsable = term.Value;
                                break;
                            case "ClaveDescripcion":
                                ((PVRetenciones)result).TipoComplemento = term.Value;
                                break;
                            case "referencia":
                                ((PVRetenciones)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVRetenciones)result).Observaciones = term.Value;
                                break;

                            case "DocumentReferences":
                                {
                                    string documentRef = term.Value;

                                    if (documentRef != null && documentRef.Length > 0)
                                    {
                                        var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                        foreach (MetadataDocumentRef itmDocRef in docRefs)
                                        {
                                            switch (itmDocRef.ApplicationType)
                                            {
                                                case MetadataDocumentRefApplicationType.Invoice:
                                                    ((PVRetenciones)result).Asociacion1 = true;
                                                    break;
                                                case MetadataDocumentRefApplicationType.ElectronicPayment:
                                                    ((PVRetenciones)result).Asociacion2 = true;
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "uuid":
                                ((PVRetenciones)result).UUID = term.Value;
                                break;

                            case "appNoPaymentStatus":
                                ((PVRetenciones)result).EstadoPagado = term.Value;
                                break;
                        }
                        break;
                    // DContaBan table: the date comes from EmisionDate; Anio, Mes, the period
                    // description, the operation number and both acknowledgment GUIDs are kept as
                    // text.
                    case ViewType.DContaBan:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVDoctosContaBan)result).GuidDocument = term.Value;
                                break;

                            // EmisionDate holds a tick count like fecha elsewhere, so the same
                            // null and FormatException rules apply.
                            case "EmisionDate":
                                ((PVDoctosContaBan)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "type":
                                ((PVDoctosContaBan)result).Tipo = term.Value;
                                break;

                            case "Anio":
                                ((PVDoctosContaBan)result).Anio = term.Value;
                                break;

                            case "Mes":
                                ((PVDoctosContaBan)result).Mes = term.Value;
                                break;

                            case "periodoDesc":
                                ((PVDoctosContaBan)result).PeriodoDescripcion = term.Value;
                                break;
                            case "noOperacion":
                                ((PVDoctosContaBan)result).NoOperacion = term.Value;
                                break;
                            case "GuidAcuseXML":
                                ((PVDoctosContaBan)result).GuidAcuseXML = term.Value;
                                break;
                            case "GuidAcusePDF":
                                ((PVDoctosContaBan)result).GuidAcusePDF = term.Value;
                                break;                                
                            case "referencia":
                                ((PVDoctosContaBan)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVDoctosContaBan)result).Observaciones = term.Value;
                                break;

                            case "appStatus":
                                ((PVDoctosContaBan)result).EstatusDoc = term.Value;
                                break;
                        }
                        break;
                    // Pagos table: the party comes from the emisor terms; monedap, formadepagop
                    // and tipocambiop fill currency, payment form and exchange rate as text.
                    case ViewType.Pagos:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVPayments)result).GuidDocument = term.Value;
                                break;

                            case "emisor rfc":
                                ((PVPayments)result).RFC = term.Value;
                                break;

                            case "emisor nombre":
                                ((PVPayments)result).RazonSocial = term.Value;
                                break;

                            case "serie":
                                ((PVPayments)result).Serie = term.Value;
                                break;

                            case "folio":
                                ((PVPayments)result).Folio = term.Value;
                                break;

                            case "fecha":
                                ((PVPayments)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "monedap":
                                ((PVPayments)result).Moneda = term.Value;
                                break;

                            case "formadepagop":
                                ((PVPayments)result).FormaPago = term.Value;
                                break;

                            case "tipocambiop":
                                ((PVPayments)result).TipoCambio = term.Value;
                                break;

                            case "total":
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);
                                try
                                {
                                    // Only "egreso" negates here; "E" keeps the amount positive,
                                    // unlike the CFD and CFDI tables, and a missing
                                    // tipocomprobante keeps it positive through the catch.
                                    if (listIndexTerms.First(otherTerm => otherTerm.Name == "tipocomprobante").Value != "egreso")
                                    {
                                        ((PVPayments)result).Total = totalConvert;
                                    }
                                    else
                                    {
                                        ((PVPayments)result).Total = decimal.Zero - totalConvert;
                                    }
                                }
                                catch
                                {
                                    ((PVPayments)result).Total = totalConvert;
                                }
                                break;

                            case "monto":
                                // Monto is parsed like total, with 0 for text that does not parse,
                                // but is never negated.
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal montoConvert);
                                ((PVPayments)result).Monto = montoConvert;
                                break;

                            case "rfcemisorctaord":
                                ((PVPayments)result).RfcEmisorCtaOrd = term.Value;
                                break;

                            case "ctaordenante":
                                ((PVPayments)result).CtaOrdenante = term.Value;
                                break;

                            case "rfcemisorctaben":
                                ((PVPayments)result).RfcEmisorCtaBen = term.Value;
                                break;

                            case "ctabeneficiario":
                                ((PVPayments)result).CtaBeneficiario = term.Value;
                                break;

                            case "uuid":
                                ((PVPayments)result).UUID = term.Value;
                                break;

                            case "numoperacion":
                                ((PVPayments)result).NumOperacion = term.Value;
                                break;

                            case "appStatus":
                                ((PVPayments)result).EstatusDoc = term.Value;
                                break;

                            case "estado validacion":
                                if (term.Value != "" && term.Value != null)
                                {
                                    ((PVPayments)result).ValidationStatus = term.Value == "OK" ? "Válido" : "Inválido";
                                }
                                break;
                            case "referencia":
                                ((PVPayments)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVPayments)result).Observaciones = term.Value;
                                break;
                            // Payment rows set only the invoice flag; other reference kinds change
                            // nothing.
                            case "DocumentReferences":
                                {
                                    string documentRef = term.Value;

                                    if (documentRef != null && documentRef.Length > 0)
                                    {
                                        var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                        foreach (MetadataDocumentRef itmDocRef in docRefs)
                                        {
                                            switch (itmDocRef.ApplicationType)
                                            {
                                                case MetadataDocumentRefApplicationType.Invoice:
                                                    ((PVPayments)result).Asociacion1 = true;
                                                    break;
                                            }
                                        }

                                    }

                                    break;
                                }
                        }
                        break;
                    // Pagos10 table: the same fields as Pagos, except that RFC and RazonSocial
                    // come from the receptor terms.
                    case ViewType.Pagos10:
                        switch (term.Name)
                        {
                            case "guid":
                                ((PVPayments)result).GuidDocument = term.Value;
                                break;

                            case "receptor rfc":
                                ((PVPayments)result).RFC = term.Value;
                                break;

                            case "receptor nombre":
                                ((PVPayments)result).RazonSocial = term.Value;
                                break;

                            case "serie":
                                ((PVPayments)result).Serie = term.Value;
                                break;

                            case "folio":
                                ((PVPayments)result).Folio = term.Value;
                                break;

                            case "fecha":
                                ((PVPayments)result).Fecha = new DateTime(Convert.ToInt64(term.Value));
                                break;

                            case "monedap":
                                ((PVPayments)result).Moneda = term.Value;
                                break;

                            case "formadepagop":
                                ((PVPayments)result).FormaPago = term.Value;
                                break;

                            case "tipocambiop":
                                ((PVPayments)result).TipoCambio = term.Value;
                                break;

                            case "total":
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal totalConvert);
                                try
                                {
                                    // Same rule as Pagos: only "egreso" negates, and a missing
                                    // tipocomprobante leaves the amount positive.
                                    if (listIndexTerms.First(otherTerm => otherTerm.Name == "tipocomprobante").Value != "egreso")
                                    {
                                        ((PVPayments)result).Total = totalConvert;
                                    }
                                    else
                                    {
                                        ((PVPayments)result).Total = decimal.Zero - totalConvert;
                                    }
                                }
                                catch
                                {
                                    ((PVPayments)result).Total = totalConvert;
                                }
                                break;

                            case "monto":
                                decimal.TryParse(term.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal montoConvert);
                                ((PVPayments)result).Monto = montoConvert;
                                break;

                            case "rfcemisorctaord":
                                ((PVPayments)result).RfcEmisorCtaOrd = term.Value;
                                break;

                            case "ctaordenante":
                                ((PVPayments)result).CtaOrdenante = term.Value;
                                break;

                            case "rfcemisorctaben":
                                ((PVPayments)result).RfcEmisorCtaBen = term.Value;
                                break;

                            case "ctabeneficiario":
                                ((PVPayments)result).CtaBeneficiario = term.Value;
                                break;

                            case "uuid":
                                ((PVPayments)result).UUID = term.Value;
                                break;

                            case "numoperacion":
                                ((PVPayments)result).NumOperacion = term.Value;
                                break;

                            case "appStatus":
                                ((PVPayments)result).EstatusDoc = term.Value;
                                break;

                            case "estado validacion":
                                if (term.Value != "" && term.Value != null)
                                {
                                    ((PVPayments)result).ValidationStatus = term.Value == "OK" ? "Válido" : "Inválido";
                                }
                                break;
                            case "referencia":
                                ((PVPayments)result).Referencia = term.Value;
                                break;
                            case "observaciones":
                                ((PVPayments)result).Observaciones = term.Value;
                                break;
                            // Same as Pagos: only invoice references set a flag.
                            case "DocumentReferences":
                                {
                                    string documentRef = term.Value;

                                    if (documentRef != null && documentRef.Length > 0)
                                    {
                                        var docRefs = JsonConvert.DeserializeObject<List<MetadataDocumentRef>>(documentRef);
                                        foreach (MetadataDocumentRef itmDocRef in docRefs)
                                        {
                                            switch (itmDocRef.ApplicationType)
                                            {
                                                case MetadataDocumentRefApplicationType.Invoice:
                                                    ((PVPayments)result).Asociacion1 = true;
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Validates each uploaded document, writes its metadata into a new temp folder, then
        /// indexes that folder once. The result holds exactly one message per input document, in
        /// input order. A document that fails gets an error message and does not stop the others.
        /// A failure to index the folder is thrown. The folder is created before the loop and is
        /// not deleted here.
        /// </summary>
        internal List<string> ProcessDocuments(List<UploadDocument> listToProcess, ControlTagSaci ct)
        {
            List<string> messages = new List<string>();

            // A random file name under the system temp path gives each call its own folder; it is
            // assigned to the field before use, so SetMetadata and IndexDirectory both see this
            // call's folder.
            _tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(_tempDirectory);
            try
            {
                // Each document runs inside its own try, so a bad file adds an error line and the
                // loop goes on to the next one.
                foreach (UploadDocument document in listToProcess)
                {
                    try
                    {
                        // The branches run in a fixed order and each writes metadata only after
                        // validation returns without throwing.
                        if (document.type == MetadataType.CFD)
                        {
                            // The guid text must be a valid Guid; otherwise the Guid constructor
                            // throws, and the handler below reports it with the general code.
                            var objCFD = Serializer.DeserializeObject<DSLCommon.CFD.Comprobante>(document.fileDecompressed);
                            var doc = new DocumentCFD(ct.GuidDSL, new Guid(document.guidDocument), objCFD, ct.timeZone);
                            // If validation throws, SetMetadata is skipped, so nothing is written
                            // into the folder for that document.
                            doc.ValidateDocumentRemoveAddenda(ct.timeZone);
                            // Writes into the shared temp folder that IndexDirectory reads once
                            // the loop ends.
                            doc.SetMetadata(_tempDirectory, true);
                        }
                        else if (document.type == MetadataType.CFDI)
                        {
                            var objCFDI = Serializer.DeserializeObject<DSLCommon.CFDI.Comprobante>(document.fileDecompressed);
                            var doc = new DocumentCFDI(ct.GuidDSL, new Guid(document.guidDocument), objCFDI, ct.timeZone);
                            doc.ValidateDocumentRemoveAddenda(ct.timeZone);
                            doc.SetMetadata(_tempDirectory, true);
                        }
                        else if (document.type == MetadataType.CFDI33)
                        {
                            // CFDI33 uploads use the same model and document class as CFDI.
                            var objCFDI = Serializer.DeserializeObject<DSLCommon.CFDI.Comprobante>(document.fileDecompressed);
                            var doc = new DocumentCFDI(ct.GuidDSL, new Guid(document.guidDocument), objCFDI, ct.timeZone);
                            doc.ValidateDocumentRemoveAddenda(ct.timeZone);
                            doc.SetMetadata(_tempDirectory, true);
                        }
                        else if (document.type == MetadataType.OtherDocument)
                        {
                            // Other documents are refused with a DSL error, which the handler
                            // below turns into an error line carrying its mapped code.
                            throw new ExceptionDSL("Not implemented", "0000",new Exception("Method not implemented OtherDocuments"));
                        }

                        // Reached only when nothing above threw; the line reads File:name|Estatus:
                        // OK |Tipo:type|GuidDocument: guid.
                        messages.Add("File:" + document.fileName + "|Estatus: OK |Tipo:" + document.type.ToString() + "|GuidDocument: " + document.guidDocument);
                    }
                    catch (Exception ex)
                    {
                        StringBuilder stbErrorDetail = new StringBuilder();
                        // Detail text is taken from the exception before the code is chosen, so
                        // both branches include it.
                        string detailErrorException = DSLErrorHandler.GetDetailErrorMessageExeption(ex);

                        stbErrorDetail.Append("File :" + document.fileName);

                        // DSL errors map their own code to AdminPAQCode and include ex.Message;
                        // any other exception uses a fixed code and omits the message, keeping
                        // only the detail text.
                        if (ex is ExceptionDSL)
                        {
                            string errorCode = DSLErrorHandler.DSLErrorConvert(((ExceptionDSL)ex).CodeError).AdminPAQCode;

                            stbErrorDetail.Append("|Error: " + errorCode + "|" + ex.Message + "|" + detailErrorException);
                        }
                        else
                        {
                            // Exceptions that are not DSL errors report the general error code, 0.
                            string errorCode = DSLErrorHandler.DSLErrorConvert("12499").AdminPAQCode;
                            stbErrorDetail.Append("|Error: " + errorCode + "|" + detailErrorException);
                        }

                        // Error lines read File :name|Error: code|..., with a space before the
                        // colon that the OK lines lack.
                        messages.Add(stbErrorDetail.ToString());
                    }

                }
                // Indexing runs once after the loop, over whatever metadata the passing documents
                // wrote; it is called even when every document failed or the input was empty.
                IDigitalStorage integradora = new DigitalStorage();
                // Failures here, or anywhere else outside the per-file handler, reach the caller,
                // so no message reports OK for a file that was not indexed.
                integradora.IndexDirectory(ct.GuidDSL, _tempDirectory);
            }
            catch (Exception)
            {
                throw;
            }
            // One message per input document, in input order; it is returned only if indexing the
            // folder succeeded.
            return messages;
        }

        /// <summary>
        /// Turns a two-digit pay-frequency code into its Spanish label; the match is exact text, so
        /// "4" without the leading zero, or null, comes back unchanged.
        /// </summary>
        private string periodicidadPagoDesc(string value)
        {
            switch (value)
            {
                case "01":
                    return "Diario";
                case "02":
                    return "Semanal";
                case "03":
                    return "Catorcenal";
                case "04":
                    return "Quincenal";
                case "05":
                    return "Mensual";
                case "06":
                    return "Bimestral";
                case "07":
                    return "Unidad obra";
                case "08":
                    return "Comisión";
                case "09":
                    return "Precio alzado";
                case "10":
                    return "Decenal";
                case "99":
                    return "Otra Periodicidad";
                default:
                    return value;
            }
        }
        #endregion
    }
}
