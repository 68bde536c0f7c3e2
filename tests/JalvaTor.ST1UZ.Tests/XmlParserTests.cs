/*
 * Tests the static XmlParser on inline XML strings and on a password-protected zip. The inputs are
 * reference lists in DATAPACKET form, a draft certificate, a certificate package and a validation
 * reply. The constructor calls Init before each test, since xUnit builds a new instance per test.
 * The schema name goes in as the second argument, and failures surface as AppParseException with a
 * message key built from that name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util.xml.PojoClasses;
using JalvaTor.ST1UZ.models;
using JalvaTor.ST1UZ.util.xml;
using PojoClasses;
using Xunit;

namespace JalvaTor.ST1UZ.Tests
{
    public class XmlParserTests
    {
        public XmlParserTests()
        {
            XmlParser.Init();
        }

        [Fact]
        public void ReferenceListsAreReadFromDataPackets()
        {
            // Attributes map as alpha to Code, IP to Titlei and PP to Titlep, and VP is not
            // checked.
            Acod acod = Assert.Single(XmlParser.ParseAcod(
                "<DATAPACKET><METADATA/><ROWDATA><ROW alpha=\"KZ\" IP=\"Казахстан\" PP=\"Казахстане\" VP=\"Казахстан\"/></ROWDATA></DATAPACKET>", "datapacket.xsd"));
            Assert.Equal(new[] { "KZ", "Казахстан", "Казахстане" }, new[] { acod.Code, acod.Titlei, acod.Titlep });

            var fcods = XmlParser.ParseFcod("<DATAPACKET><ROWDATA><ROW part=\"1\" code=\"A\" en=\"One\"/><ROW code=\"B\" en=\"Two\"/></ROWDATA></DATAPACKET>", "datapacket.xsd");
            // The second row has no part attribute and still comes out with Type 2.
            Assert.Equal(new[] { "1A:One", "2B:Two" }, fcods.Select(f => f.Type + f.Code + ":" + f.Description));

            var ecods = XmlParser.ParseEcod("<DATAPACKET><ROWDATA><ROW code=\"7\" ru=\"Семь\"/><ROW code=\"x\" ru=\"Нет\"/></ROWDATA></DATAPACKET>", "datapacket.xsd");
            // A non-numeric code such as "x" is read as 0 rather than rejected.
            Assert.Equal(new[] { "7Семь", "0Нет" }, ecods.Select(e => e.Code + e.Title));

            // Text that is not XML gives null, while well-formed XML that fails the schema throws
            // "error_schema_validate_" followed by the schema name.
            Assert.Null(XmlParser.ParseAcod("не XML", "datapacket.xsd"));
            Assert.Equal("error_schema_validate_datapacket.xsd",
                Assert.Throws<AppParseException>(() => XmlParser.ParseEcod("<ROWDATA/>", "datapacket.xsd")).Message);
        }

        [Fact]
        public void SimProjectDraftIsReadWithItemsAndDates()
        {
            // Dates are written day first in dd.MM.yyyy form, and commodity elements under
            // uGoodsList become Items in document order.
            Certificate certificate = XmlParser.ParseSimProject(
                "<certificates><row referenceNo=\"RUUZ6007000005\" sender=\"Отправитель\" status=\"1\" created=\"05.03.2026\" issued=\"07.03.2026\">"
                + "<uGoodsList><commodity idx=\"0\" title=\"Болты\" origin=\"П\"/><commodity idx=\"1\" title=\"Гайки\" origin=\"Д\"/></uGoodsList></row></certificates>",
                "certificates.xsd");

            Assert.Equal("RUUZ6007000005", certificate.ReferenceNo);
            Assert.Equal("Отправитель", certificate.Sender);
            Assert.Equal(new DateTime(2026, 3, 5), certificate.Created);
            Assert.Equal(new DateTime(2026, 3, 7), certificate.Issued);
            Assert.Equal(new[] { "Болты:П", "Гайки:Д" }, certificate.Items.Select(i => i.Title + ":" + i.Origin));
            // A root with no row gives null, and a schema file that cannot be found throws
            // "error_loading_xsd_" followed by its name.
            Assert.Null(XmlParser.ParseSimProject("<certificates/>", "certificates.xsd"));
            Assert.Equal("error_loading_xsd_missing.xsd",
                Assert.Throws<AppParseException>(() => XmlParser.ParseSimProject("<certificates/>", "missing.xsd")).Message);
        }

        /// <summary>
        /// Writes a zip with one entry, package.xml, protected by a password equal to the ARM's
        /// armKey, which the parser uses to open it. The lastKnownChange attribute is inserted as
        /// given.
        /// </summary>
        private static CertificatePackage ParsePackage(string lastKnownChange)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                zip.Password = "secret";
                zip.PutNextEntry(new ZipEntry("package.xml"));
                byte[] xml = Encoding.UTF8.GetBytes("<certificates><arm lastKnownChange=\"" + lastKnownChange + "\"/>"
                    + "<row referenceNo=\"RUUZ6007000009\" actDate=\"02.03.2026\"/></certificates>");
                zip.Write(xml, 0, xml.Length);
            }
            // The parser is only given the key here, so the ARM needs nothing else.
            Arm arm = new Arm { ArmIcod = new ArmIcod { IcodInfo = new IcodInfo { armKey = "secret" } } };
            return XmlParser.ParseCertificatePackage(path, arm, "certificates.xsd");
        }

        [Fact]
        public void CertificatePackageReadsLastKnownChange()
        {
            CertificatePackage package = ParsePackage("17");

            Assert.Equal(17, package.lastKnownChange);
            Certificate certificate = Assert.Single(package.certificates);
            Assert.Equal("RUUZ6007000009", certificate.ReferenceNo);
            Assert.Equal(new DateTime(2026, 3, 2), certificate.ActDate);
            // An empty lastKnownChange attribute is read as 0.
            Assert.Equal(0, ParsePackage("").lastKnownChange);
        }

        [Fact]
        public void ValidationReplyGivesOneErrorMapPerError()
        {
            ValidateCertificate reply = XmlParser.ParseValidateCertificate(
                "<validation><certificate><error field=\"sender\">Нет отправителя</error><error field=\"madeIn\">Нет страны</error></certificate></validation>",
                "validation.xsd");

            // Each error element becomes one error map, in document order, and its text is the
            // message.
            Assert.Equal(new[] { "Нет отправителя", "Нет страны" }, reply.errorMaps.Select(e => e.errorMsg));
        }
    }
}
