/*
 * Checks how ViewerProvider turns stored index entries into listing rows for each view type,
 * feeding it JSON term arrays directly instead of reading an index. Entry builds one entry in the
 * form DocumentSearcher returns, and Rows runs a view over a list of them and casts the rows. The
 * cases cover which terms fill which columns, the party each view shows, sign and label rules,
 * reference flags, and how one bad entry fails the whole call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSLCommon;
using Indexer.Implement.Index;
using Newtonsoft.Json;
using Xunit;

namespace DigitalStorage.Tests
{
    public class ListingTests
    {
        /// <summary>
        /// Midnight of 1 January 2000 as a tick count, the form date terms are stored in; the tests
        /// assert it back as new DateTime(2000, 1, 1).
        /// </summary>
        const string Year2000 = "630822816000000000";

        /// <summary>
        /// One stored index entry from name/value pairs.
        /// </summary>
        static string Entry(params string[] nameValues)
        {
            // Pairs consecutive strings as name and value, so an odd count throws on the last
            // pair. A null value is kept, which lets a test send a term with no value.
            return JsonConvert.SerializeObject(nameValues.Chunk(2).Select(pair => new IndexTerm { Name = pair[0], Value = pair[1] }));
        }

        static List<T> Rows<T>(ViewType viewType, params string[] entries)
        {
            // Cast throws InvalidCastException if the view yields a row class other than T.
            return new ViewerProvider(viewType).GetHeaderFromDocuments(entries.ToList()).Cast<T>().ToList();
        }

        /// <summary>
        /// The CFD view expects the receptor's RFC and name and no validation status; the CFDI view
        /// expects the emisor's and turns "OK" into Válido.
        /// </summary>
        [Theory]
        [InlineData(ViewType.CFD, "RRR010101RRR", "Receptor SA", null)]
        [InlineData(ViewType.CFDI, "EEE010101EEE", "Emisor SA", "Válido")]
        public void InvoicesShowTheirViewsParty(ViewType viewType, string rfc, string razonSocial, string validationStatus)
        {
            List<PVAlmacenados> rows = Rows<PVAlmacenados>(viewType,
                Entry("guid", "g1", "fecha", Year2000, "serie", "A", "folio", "1", "tipocomprobante", "ingreso", "total", "100.50",
                    "emisor rfc", "EEE010101EEE", "emisor nombre", "Emisor SA", "receptor rfc", "RRR010101RRR", "receptor nombre", "Receptor SA",
                    "uuid", "U1", "estado validacion", "OK", "referencia", "R1"),
                Entry("guid", "g2", "serie", "B", "total", "7"));

            Assert.Equal(2, rows.Count);
            Assert.Equal("g1", rows[0].GuidDocument);
            Assert.Equal(new DateTime(2000, 1, 1), rows[0].Fecha);
            // Total "100.50" comes through as 100.50m, and the referencia term fills Referencia.
            Assert.Equal(("A", "1", "ingreso", 100.50m, "U1", "R1"), (rows[0].Serie, rows[0].Folio, rows[0].TipoComprobante, rows[0].Total, rows[0].UUID, rows[0].Referencia));
            Assert.Equal((rfc, razonSocial, validationStatus), (rows[0].RFC, rows[0].RazonSocial, rows[0].ValidationStatus));
            // The sparse second entry keeps its order: missing text columns stay null and total
            // "7" still parses to 7.
            Assert.Equal(("g2", "B", 7m, null), (rows[1].GuidDocument, rows[1].Serie, rows[1].Total, rows[1].RFC));
        }

        [Fact]
        public void OtherDocumentsListNameAndType()
        {
            // Other documents take their date from timeStamp, Nombre from archivo origen and
            // Responsable from usuarioresponsable.
            List<PVOthers> rows = Rows<PVOthers>(ViewType.OtherDocument,
                Entry("guid", "o1", "timeStamp", Year2000, "archivo origen", "contrato.pdf", "documentType", "Pdf", "usuarioresponsable", "ana", "proceso", "compras"),
                Entry("guid", "o2", "archivo origen", "foto.png", "documentType", "Image", "observaciones", "x"));

            Assert.Equal(("o1", new DateTime(2000, 1, 1), "contrato.pdf", "Pdf", "ana", "compras"), (rows[0].GuidDocument, rows[0].Fecha, rows[0].Nombre, rows[0].Tipo, rows[0].Responsable, rows[0].Proceso));
            // The observaciones term fills the shared Observaciones column.
            Assert.Equal(("o2", "foto.png", "Image", "x"), (rows[1].GuidDocument, rows[1].Nombre, rows[1].Tipo, rows[1].Observaciones));
        }

        [Fact]
        public void PayrollListsTheReceipt()
        {
            List<PVReciboNomina> rows = Rows<PVReciboNomina>(ViewType.Nomina,
                Entry("guid", "n1", "fecha", Year2000, "total", "900.00", "Nom SubTotal", "1000.00", "Nom Descuento", "100", "Nom Retencion", "50.5",
                    "receptor nombre", "Juan Pérez", "receptor rfc", "PEJJ800101AAA", "Nom NumEmpleado", "15", "Nom PeriodicidadPago", "04",
                    "Nom NetoRecibo", "849.50", "Nom FechaPago", "630823680000000000"),
                Entry("guid", "n2", "receptor nombre", "María López", "Nom Departamento", "Ventas"));

            // Nom SubTotal, Nom Descuento and Nom Retencion fill SubTotal, Descuento and
            // TotalImpuestosRetenidos as decimals.
            Assert.Equal((900m, 1000m, 100m, 50.5m), (rows[0].Total, rows[0].SubTotal, rows[0].Descuento, rows[0].TotalImpuestosRetenidos));
            Assert.Equal(("Juan Pérez", "PEJJ800101AAA", "15", "Quincenal", "849.50"), (rows[0].NombreEmpleado, rows[0].RFC, rows[0].NumEmpleado, rows[0].PeriodicidadPago, rows[0].NetoRecibo));
            // 630823680000000000 minus Year2000 is 864000000000 ticks, exactly one day, so the
            // payment date is 2 January 2000.
            Assert.Equal(new DateTime(2000, 1, 2), rows[0].FechaPago);
            Assert.Equal(("n2", "María López", "Ventas"), (rows[1].GuidDocument, rows[1].NombreEmpleado, rows[1].Departamento));
        }

        /// <summary>
        /// RetencionINE expects the emisor and Válido; CompPagoNodoRet10 expects the receptor and
        /// no status.
        /// </summary>
        [Theory]
        [InlineData(ViewType.RetencionINE, "EEE010101EEE", "Emisor SA", "Válido")]
        [InlineData(ViewType.CompPagoNodoRet10, "RRR010101RRR", "Receptor SA", null)]
        public void WithholdingsShowTheirViewsParty(ViewType viewType, string rfc, string razonSocial, string validationStatus)
        {
            List<PVRetenciones> rows = Rows<PVRetenciones>(viewType,
                Entry("guid", "w1", "fecha", Year2000, "folioStr", "F-9", "folio", "ignored", "emisor rfc", "EEE010101EEE", "emisor nombre", "Emisor SA",
                    "receptor rfc", "RRR010101RRR", "receptor nombre", "Receptor SA", "total", "300", "tipocomprobante", "egreso",
                    "ClaveDescripcion", "Arrendamiento", "estado validacion", "OK"),
                Entry("guid", "w2", "uuid", "U2"));

            // Folio comes from folioStr and TipoComplemento from ClaveDescripcion; total 300 stays
            // positive despite the egreso tipocomprobante.
            Assert.Equal(("F-9", 300m, "Arrendamiento"), (rows[0].Folio, rows[0].Total, rows[0].TipoComplemento));
            Assert.Equal((rfc, razonSocial, validationStatus), (rows[0].RFC, rows[0].RazonSocial, rows[0].ValidationStatus));
            Assert.Equal(("w2", "U2"), (rows[1].GuidDocument, rows[1].UUID));
        }

        [Fact]
        public void AccountingAndBankDocumentsListTheirPeriod()
        {
            List<PVDoctosContaBan> rows = Rows<PVDoctosContaBan>(ViewType.DContaBan,
                Entry("guid", "c1", "EmisionDate", Year2000, "type", "Balanza", "Anio", "2020", "Mes", "05", "periodoDesc", "Mayo", "GuidAcuseXML", "ax", "GuidAcusePDF", "ap"),
                Entry("guid", "c2", "type", "Catalogo", "noOperacion", "77"));

            // The date comes from EmisionDate, and type and periodoDesc fill Tipo and
            // PeriodoDescripcion.
            Assert.Equal((new DateTime(2000, 1, 1), "Balanza", "2020", "05", "Mayo", "ax", "ap"), (rows[0].Fecha, rows[0].Tipo, rows[0].Anio, rows[0].Mes, rows[0].PeriodoDescripcion, rows[0].GuidAcuseXML, rows[0].GuidAcusePDF));
            Assert.Equal(("c2", "Catalogo", "77"), (rows[1].GuidDocument, rows[1].Tipo, rows[1].NoOperacion));
        }

        /// <summary>
        /// Pagos expects the emisor's RFC and name and Pagos10 the receptor's.
        /// </summary>
        [Theory]
        [InlineData(ViewType.Pagos, "EEE010101EEE", "Emisor SA")]
        [InlineData(ViewType.Pagos10, "RRR010101RRR", "Receptor SA")]
        public void PaymentsShowTheirViewsParty(ViewType viewType, string rfc, string razonSocial)
        {
            List<PVPayments> rows = Rows<PVPayments>(viewType,
                Entry("guid", "p1", "fecha", Year2000, "emisor rfc", "EEE010101EEE", "emisor nombre", "Emisor SA", "receptor rfc", "RRR010101RRR",
                    "receptor nombre", "Receptor SA", "monedap", "MXN", "formadepagop", "03", "total", "0", "monto", "1500.25", "numoperacion", "OP1"),
                Entry("guid", "p2", "serie", "P", "ctabeneficiario", "0123"));

            Assert.Equal((rfc, razonSocial), (rows[0].RFC, rows[0].RazonSocial));
            // Monto 1500.25 is read from monto, apart from the total of 0; monedap and
            // formadepagop fill Moneda and FormaPago.
            Assert.Equal(("MXN", "03", 1500.25m, "OP1", new DateTime(2000, 1, 1)), (rows[0].Moneda, rows[0].FormaPago, rows[0].Monto, rows[0].NumOperacion, rows[0].Fecha));
            Assert.Equal(("p2", "P", "0123"), (rows[1].GuidDocument, rows[1].Serie, rows[1].CtaBeneficiario));
        }

        /// <summary>
        /// The same total of 150 is expected negative for egreso or E in the CFD view and for
        /// egreso in Pagos, but positive for E in Pagos10.
        /// </summary>
        [Theory]
        [InlineData(ViewType.CFD, "egreso", -150)]
        [InlineData(ViewType.CFD, "E", -150)]
        [InlineData(ViewType.Pagos, "egreso", -150)]
        [InlineData(ViewType.Pagos10, "E", 150)]
        public void TotalIsSignedByTipoComprobante(ViewType viewType, string tipoComprobante, int expected)
        {
            PVResult row = new ViewerProvider(viewType).GetHeaderFromDocuments(new List<string> { Entry("total", "150", "tipocomprobante", tipoComprobante) }).Single();

            // Total is declared on each row class, not on PVResult, so dynamic reaches it on
            // whichever class the view returns.
            Assert.Equal(expected, (decimal)((dynamic)row).Total);
        }

        [Fact]
        public void DocumentReferencesSetOnlyTheFlagsTheViewKnows()
        {
            string references = "[{\"ApplicationType\":\"Invoice\"},{\"ApplicationType\":\"PurchaseOrder\"}]";

            PVAlmacenados invoice = Rows<PVAlmacenados>(ViewType.CFDI, Entry("DocumentReferences", references)).Single();
            PVReciboNomina payroll = Rows<PVReciboNomina>(ViewType.Nomina, Entry("DocumentReferences", references)).Single();
            PVPayments payment = Rows<PVPayments>(ViewType.Pagos, Entry("DocumentReferences", "[{\"ApplicationType\":\"ElectronicPayment\"}]")).Single();
            PVAlmacenados none = Rows<PVAlmacenados>(ViewType.CFD, Entry("DocumentReferences", "")).Single();

            // In the CFDI view, Invoice and PurchaseOrder references set Asociacion1 and
            // Asociacion3.
            Assert.Equal((true, false, true), (invoice.Asociacion1, invoice.Asociacion2, invoice.Asociacion3));
            // In Nomina the same Invoice reference sets Asociacion1 only.
            Assert.Equal((true, false), (payroll.Asociacion1, payroll.Asociacion2));
            Assert.False(payment.Asociacion1);
            // An empty DocumentReferences term sets no flag and throws nothing.
            Assert.Equal((false, false, false), (none.Asociacion1, none.Asociacion2, none.Asociacion3));
        }

        [Fact]
        public void DocumentTypeIsKeptOnlyWhenDefined()
        {
            // Only an exact enum name is kept: "excel", a null value and "1" all list as null.
            List<PVOthers> rows = Rows<PVOthers>(ViewType.OtherDocument,
                Entry("documentType", "Excel"), Entry("documentType", "excel"), Entry("documentType", null), Entry("documentType", "1"));

            Assert.Equal(new[] { "Excel", null, null, null }, rows.Select(row => row.Tipo));
        }

        [Fact]
        public void PayrollPeriodicityCodesBecomeLabels()
        {
            List<PVReciboNomina> rows = Rows<PVReciboNomina>(ViewType.Nomina,
                Entry("Nom PeriodicidadPago", "01"), Entry("Nom PeriodicidadPago", "99"), Entry("Nom PeriodicidadPago", "1"), Entry("Nom PeriodicidadPago", null));

            // 01 becomes Diario and 99 becomes Otra Periodicidad, while "1" is kept as written and
            // null stays null.
            Assert.Equal(new[] { "Diario", "Otra Periodicidad", "1", null }, rows.Select(row => row.PeriodicidadPago));
        }

        [Fact]
        public void DatesAreTickCountsAndABadOneFailsTheWholeCall()
        {
            // A date term holds DateTime ticks as decimal text and is read back to the same tick
            // count.
            Assert.Equal(new DateTime(2019, 11, 20, 17, 45, 10).Ticks, Rows<PVAlmacenados>(ViewType.CFD, Entry("fecha", new DateTime(2019, 11, 20, 17, 45, 10).Ticks.ToString())).Single().Fecha.Ticks);
            // One unparseable date fails the call even though the first entry is fine, so no rows
            // come back.
            Assert.Throws<FormatException>(() => Rows<PVAlmacenados>(ViewType.CFD, Entry("guid", "ok"), Entry("fecha", "2019-11-20")));
            // A negative tick count lies outside DateTime's range.
            Assert.Throws<ArgumentOutOfRangeException>(() => Rows<PVReciboNomina>(ViewType.Nomina, Entry("Nom FechaPago", "-1")));
        }

        [Fact]
        public void AMalformedEntryFailsTheWholeCall()
        {
            // A truncated JSON entry throws from the JSON reader.
            Assert.ThrowsAny<JsonException>(() => Rows<PVPayments>(ViewType.Pagos, Entry("guid", "ok"), "[{\"Name\":\"guid\","));
            // The entry text "null" is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Rows<PVPayments>(ViewType.Pagos, Entry("guid", "ok"), "null"));
            // DocumentReferences must hold a JSON array; an object throws
            // JsonSerializationException.
            Assert.Throws<JsonSerializationException>(() => Rows<PVAlmacenados>(ViewType.CFD, Entry("DocumentReferences", "{}")));
        }
    }
}
