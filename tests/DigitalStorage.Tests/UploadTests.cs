/*
 * Tests the document upload path end to end. The Cfd and Cfdi helpers build CFD 2.2 and CFDI
 * 3.2/3.3 XML, and Upload wraps each in an UploadDocument. Process sends a batch through
 * ViewerProvider.ProcessDocuments for one DSL guid, using the Mexico City time zone. Search then
 * opens that DSL's index folder and turns every stored document into header rows for a view type.
 * The facts check the per-file status lines, the indexed values, that a reused guidDocument
 * replaces its entry, the error codes and their order, and that validation drops the addenda.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DigitalStorage.Documents;
using DSLCommon;
using DSLCommon.Add;
using Indexer.Implement.Search;
using Indexer.Implement.Storage;
using SaciEntities.Sessions.Etc;
using SaciReferences.ConfigurationServices;
using Xunit;

namespace DigitalStorage.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// IANA time zone name, given both to the upload control tag and to DocumentCFD validation.
        /// </summary>
        const string MexicoCity = "America/Mexico_City";

        /// <summary>
        /// Builds a CFD 2.2 in the cfd/2 namespace, with an addenda so its removal can be checked.
        /// Version, date and issuer RFC can be overridden to trigger errors. Because it is an
        /// egreso, the expected stored total of 1160.50 is negative.
        /// </summary>
        static string Cfd(string version = "2.2", string fecha = "2012-03-15T10:30:00", string emisorRfc = "AAA010101AAA")
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Comprobante xmlns=\"http://www.sat.gob.mx/cfd/2\" version=\"" + version
                + "\" serie=\"A\" folio=\"101\" fecha=\"" + fecha + "\" tipoDeComprobante=\"egreso\" total=\"1160.50\">"
                + "<Emisor rfc=\"" + emisorRfc + "\" nombre=\"Proveedora SA\"><DomicilioFiscal calle=\"Reforma\"/></Emisor>"
                + "<Receptor rfc=\"BBB020202BBB\" nombre=\"Comercial SA\"/><Addenda><Pedido numero=\"55\"/></Addenda></Comprobante>";
        }

        /// <summary>
        /// A CFDI 3.3, or 3.2 with its lower-case attributes.
        /// </summary>
        static string Cfdi(string version = "3.3", string fecha = "2019-11-20T17:45:10", string receptorRfc = "FFF060606FFF", string uuid = "AB12CD34-0000-4000-8000-123456789ABC")
        {
            // In 3.2 the attribute names are lower case, so "Version" becomes "version" and "Rfc"
            // becomes "rfc", while 3.3 keeps the names as given. The TimbreFiscalDigital UUID
            // attribute is not passed through this, so it stays upper case in both.
            Func<string, string> name = attribute => version == "3.2" ? attribute.ToLowerInvariant() : attribute;
            // 3.2 produces an ingreso with total 2320.00, while 3.3 produces type E with total
            // 58.00, which the tests expect to be stored as -58.00.
            return "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" "
                + name("Version") + "=\"" + version + "\" " + name("Serie") + "=\"C\" " + name("Folio") + "=\"900\" " + name("Fecha") + "=\"" + fecha + "\" "
                + (version == "3.2" ? "tipoDeComprobante=\"ingreso\" total=\"2320.00\">" : "TipoDeComprobante=\"E\" Total=\"58.00\">")
                + "<cfdi:Emisor " + name("Rfc") + "=\"EEE050505EEE\" " + name("Nombre") + "=\"Tienda SA\"/>"
                + "<cfdi:Receptor " + name("Rfc") + "=\"" + receptorRfc + "\" " + name("Nombre") + "=\"Cliente Dos\"/>"
                + "<cfdi:Complemento><tfd:TimbreFiscalDigital UUID=\"" + uuid + "\"/></cfdi:Complemento></cfdi:Comprobante>";
        }

        static UploadDocument Upload(string fileName, MetadataType type, string xml, string guidDocument = null)
        {
            // Without a guidDocument a fresh guid is used; passing an existing one targets the
            // entry already stored under it.
            return new UploadDocument { fileName = fileName, type = type, guidDocument = guidDocument ?? Guid.NewGuid().ToString(), fileDecompressed = xml };
        }

        static List<string> Process(Guid guidDSL, params UploadDocument[] documents)
        {
            // Returns one status line per document. The DSL guid chooses which index receives the
            // documents.
            return new ViewerProvider().ProcessDocuments(documents.ToList(), new ControlTagSaci { GuidDSL = guidDSL, timeZone = MexicoCity });
        }

        static string IndexPath(Guid guidDSL)
        {
            // Each DSL gets its own folder: the configured index location joined with the guid
            // string.
            return Path.Combine((string)new ConfigurationClient().GetValue("DigitalStorage", "AppSettings", "indexLocationPath"), guidDSL.ToString());
        }

        static List<T> Search<T>(Guid guidDSL, ViewType viewType)
        {
            using (IndexStorage storage = new IndexStorage(IndexPath(guidDSL)))
            {
                // Reads every stored document in the DSL's index and converts each into a header
                // row shaped by viewType. Cast fails if those rows are not of type T.
                return new ViewerProvider(viewType).GetHeaderFromDocuments(DocumentSearcher.GetAllDocuments(storage)).Cast<T>().ToList();
            }
        }

        [Fact]
        public void ValidFilesAreIndexedIntoTheirDSLAndListed()
        {
            Guid guidDSL = Guid.NewGuid();
            UploadDocument cfd = Upload("cfd22.xml", MetadataType.CFD, Cfd());
            UploadDocument cfdi32 = Upload("cfdi32.xml", MetadataType.CFDI, Cfdi("3.2", "2015-06-01T08:00:00"));
            UploadDocument cfdi33 = Upload("cfdi33.xml", MetadataType.CFDI33, Cfdi());

            List<string> messages = Process(guidDSL, cfd, cfdi32, cfdi33);

            // Success lines read "File:name|Estatus: OK |Tipo:type|GuidDocument: guid" and come
            // back in input order.
            Assert.Equal(new[] { "File:cfd22.xml|Estatus: OK |Tipo:CFD|GuidDocument: " + cfd.guidDocument,
                "File:cfdi32.xml|Estatus: OK |Tipo:CFDI|GuidDocument: " + cfdi32.guidDocument,
                "File:cfdi33.xml|Estatus: OK |Tipo:CFDI33|GuidDocument: " + cfdi33.guidDocument }, messages);
            List<PVAlmacenados> cfdRows = Search<PVAlmacenados>(guidDSL, ViewType.CFD);
            // The CFD view lists all three documents, not only the CFD one.
            Assert.Equal(3, cfdRows.Count);
            PVAlmacenados cfdRow = cfdRows.Single(row => row.GuidDocument == cfd.guidDocument);
            // For this CFD, RFC and RazonSocial come from the Receptor, and the egreso total is
            // negative.
            Assert.Equal((new DateTime(2012, 3, 15, 10, 30, 0), "A", "101", -1160.50m, "BBB020202BBB", "Comercial SA"),
                (cfdRow.Fecha, cfdRow.Serie, cfdRow.Folio, cfdRow.Total, cfdRow.RFC, cfdRow.RazonSocial));
            List<PVAlmacenados> cfdiRows = Search<PVAlmacenados>(guidDSL, ViewType.CFDI);
            PVAlmacenados row32 = cfdiRows.Single(row => row.GuidDocument == cfdi32.guidDocument);
            PVAlmacenados row33 = cfdiRows.Single(row => row.GuidDocument == cfdi33.guidDocument);
            // For the 3.2 ingreso, RFC and RazonSocial are the Emisor's and the total stays
            // positive.
            Assert.Equal((new DateTime(2015, 6, 1, 8, 0, 0), "C", "900", 2320.00m, "EEE050505EEE", "Tienda SA", "AB12CD34-0000-4000-8000-123456789ABC", "Válido"),
                (row32.Fecha, row32.Serie, row32.Folio, row32.Total, row32.RFC, row32.RazonSocial, row32.UUID, row32.ValidationStatus));
            Assert.Equal((new DateTime(2019, 11, 20, 17, 45, 10), -58.00m, "E"), (row33.Fecha, row33.Total, row33.TipoComprobante));

            // Re-uploads under cfdi33's guidDocument with a different UUID.
            Process(guidDSL, Upload("again.xml", MetadataType.CFDI33, Cfdi(uuid: "11111111-2222-3333-4444-555555555555"), cfdi33.guidDocument));

            cfdiRows = Search<PVAlmacenados>(guidDSL, ViewType.CFDI);
            // The count stays at three and the UUID changes, so the entry was replaced rather than
            // duplicated.
            Assert.Equal(3, cfdiRows.Count);
            Assert.Equal("11111111-2222-3333-4444-555555555555", cfdiRows.Single(row => row.GuidDocument == cfdi33.guidDocument).UUID);
            // A DSL guid that never received uploads yields no rows.
            Assert.Empty(Search<PVAlmacenados>(Guid.NewGuid(), ViewType.CFDI));
        }

        [Fact]
        public void EachFailingFileGetsItsErrorLineAndNoEntry()
        {
            Guid guidDSL = Guid.NewGuid();
            UploadDocument valid = Upload("valid.xml", MetadataType.CFDI, Cfdi());

            // Eight failing files and one valid file in a single batch. Each file gets its own
            // message, in order, and one failure does not stop the rest.
            List<string> messages = Process(guidDSL,
                Upload("version.xml", MetadataType.CFD, Cfd(version: "3.2")),
                Upload("cfdiversion.xml", MetadataType.CFDI, Cfdi(version: "2.2")),
                Upload("rfc.xml", MetadataType.CFDI, Cfdi(receptorRfc: "")),
                Upload("fecha.xml", MetadataType.CFD, Cfd(fecha: "2099-01-01T00:00:00")),
                Upload("uuid.xml", MetadataType.CFDI33, Cfdi(uuid: "")),
                Upload("other.pdf", MetadataType.OtherDocument, ""),
                Upload("factura.xml", MetadataType.CFDI, "<factura/>"),
                Upload("guid.xml", MetadataType.CFDI, Cfdi(), "not-a-guid"),
                valid);

            // Error lines use "File :" (with a space), then the code, then the message twice.
            Assert.Equal("File :version.xml|Error: 12401|Version not accepted: 3.2|Version not accepted: 3.2", messages[0]);
            Assert.StartsWith("File :cfdiversion.xml|Error: 12401|", messages[1]);
            Assert.StartsWith("File :rfc.xml|Error: 12402|", messages[2]);
            // A date in 2099 lies in the future and is rejected with 12403.
            Assert.StartsWith("File :fecha.xml|Error: 12403|", messages[3]);
            Assert.StartsWith("File :uuid.xml|Error: 12404|", messages[4]);
            // OtherDocument uploads are not handled and report code 0.
            Assert.Equal("File :other.pdf|Error: 0|Not implemented|Not implemented | Method not implemented OtherDocuments", messages[5]);
            // XML that does not match the expected schema fails deserialization with code 0.
            Assert.StartsWith("File :factura.xml|Error: 0|There is an error in XML document", messages[6]);
            Assert.StartsWith("File :guid.xml|Error: 0|", messages[7]);
            Assert.StartsWith("File:valid.xml|Estatus: OK ", messages[8]);
            // Only the valid file reaches the index.
            Assert.Equal(valid.guidDocument, Search<PVAlmacenados>(guidDSL, ViewType.CFDI).Single().GuidDocument);

            // A DSL whose index can't be opened fails the upload instead of reporting its files OK.
            Guid unavailable = Guid.NewGuid();
            // An empty file is placed where the DSL's index folder should be, so opening the index
            // throws an IOException.
            File.WriteAllText(IndexPath(unavailable), "");
            Assert.ThrowsAny<IOException>(() => Process(unavailable, valid));
        }

        /// <summary>
        /// Three hours before UTC now is future in Mexico City but past in Tokyo, so Tokyo passes
        /// (null code). An impossible date such as month 13 also yields 12403. With an empty issuer
        /// RFC the result is 12402 even though the date would fail, so the RFC check runs first.
        /// </summary>
        [Theory]
        [InlineData(MexicoCity, "12403")]
        [InlineData("Asia/Tokyo", null)]
        [InlineData(MexicoCity, "12403", "2019-13-40T00:00:00")]
        [InlineData(MexicoCity, "12402", null, "")]
        public void DateIsCheckedAgainstNowInTheDSLsTimeZoneAfterTheRFCs(string timeZone, string code, string fecha = null, string emisorRfc = "AAA010101AAA")
        {
            // Three hours ago in UTC is still ahead of the clock in Mexico City, and long past in Tokyo.
            fecha = fecha ?? DateTime.UtcNow.AddHours(-3).ToString("s");
            // Builds the document directly from the deserialized Comprobante, without going
            // through ProcessDocuments.
            DocumentCFD document = new DocumentCFD(Guid.NewGuid(), Guid.NewGuid(), Serializer.DeserializeObject<DSLCommon.CFD.Comprobante>(Cfd(fecha: fecha, emisorRfc: emisorRfc)), timeZone);

            // Record.Exception returns null when validation passes, which the null cases expect.
            Exception error = Record.Exception(() => document.ValidateDocumentRemoveAddenda(timeZone));

            Assert.Equal(code, (error as ExceptionDSL)?.CodeError);
        }

        [Fact]
        public void ValidationDropsTheAddenda()
        {
            DSLCommon.CFD.Comprobante comprobante = Serializer.DeserializeObject<DSLCommon.CFD.Comprobante>(Cfd());
            Assert.NotNull(comprobante.Addenda);

            // Validation changes the Comprobante it was given; no copy is checked here.
            new DocumentCFD(Guid.NewGuid(), Guid.NewGuid(), comprobante, MexicoCity).ValidateDocumentRemoveAddenda(MexicoCity);

            Assert.Null(comprobante.Addenda);
        }
    }
}
