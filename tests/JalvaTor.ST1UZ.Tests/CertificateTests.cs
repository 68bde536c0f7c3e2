/*
 * Unit tests for the Certificate model that need no database. They cover four areas: the string
 * indexer that returns a validation message per field, item numbering when items are added,
 * inserted and removed, the thirteen font-size properties mirrored into RenderingSetup, and the
 * status colour and parsing of the reference and blank numbers. Valid() gives a certificate that
 * passes every checked column, which serves as the baseline against a deliberately broken one.
 */
using System.Drawing;
using System.Linq;
using JalvaTor.ST1UZ.models;
using Xunit;

namespace JalvaTor.ST1UZ.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// Sets exactly the fields the indexer checks in the first test, with ActDate set to today
        /// so the date rule is met.
        /// </summary>
        private static Certificate Valid()
        {
            return new Certificate
            {
                ReferenceNo = "RUUZ6007000123", Sender = "Отправитель", DeclaratorFio = "Иванов", Expert = "Петров",
                MadeIn = "Российской Федерации", ActNumber = "15", ActDate = System.DateTime.Today
            };
        }

        [Fact]
        public void ValidationIndexerNamesTheBadField()
        {
            Certificate certificate = Valid();
            foreach (string column in new[] { "ReferenceNo", "Sender", "DeclaratorFio", "Expert", "MadeIn", "ActNumber", "ActDate", "Comment" })
                Assert.Equal("", certificate[column]);

            // Each field is broken in a different way: a letter among the last six characters of
            // ReferenceNo, a whitespace-only Sender, a 201-character DeclaratorFio and an empty
            // MadeIn, while Expert, ActNumber and ActDate are left unset.
            Certificate bad = new Certificate { ReferenceNo = "RUUZ600700012A", Sender = " ", DeclaratorFio = new string('и', 201), MadeIn = "" };
            Assert.Equal("Поле номер акта должно содержать 6 знаков.", bad["ReferenceNo"]);
            // A number that is only six characters long gets the same message as one with a
            // non-digit, so the rule rejects both wrong length and wrong content.
            Assert.Equal("Поле номер акта должно содержать 6 знаков.", new Certificate { ReferenceNo = "RUUZ60" }["ReferenceNo"]);
            Assert.StartsWith("Отправитель обязательное поле", bad["Sender"]);
            Assert.StartsWith("Ф.И.О. заявителя обязательное поле", bad["DeclaratorFio"]);
            Assert.StartsWith("Ф.И.О. эксперта обязательное поле", bad["Expert"]);
            Assert.StartsWith("Страна происхождения товара обязательное поле", bad["MadeIn"]);
            Assert.StartsWith("Номер акта экспертизы обязательное поле", bad["ActNumber"]);
            Assert.Equal("Дата акта экспертизы обязательное поле.", bad["ActDate"]);
            // Error reports the ActDate message here, not the message for ReferenceNo, the first
            // column checked.
            Assert.Equal("Дата акта экспертизы обязательное поле.", bad.Error);
            // Recipient has no rule, so the indexer returns an empty string for it.
            Assert.Equal("", bad["Recipient"]);
        }

        [Fact]
        public void ItemsAreAddedInsertedAndRemovedWithTheirNumbers()
        {
            Certificate certificate = new Certificate();
            certificate.AddCertificateItem().Title = "A";
            certificate.AddCertificateItem().Title = "C";
            certificate.InsertCertificateItem(1).Title = "B";
            // Idx is not the list position: A is added as 0 and C follows, then B is inserted at
            // position 1, which ends as 0A, 2B, 3C.
            Assert.Equal(new[] { "0A", "2B", "3C" }, certificate.Items.Select(i => i.Idx + i.Title));
            Assert.All(certificate.Items, i => Assert.Same(certificate, i.Certificate));

            certificate.RemoveCertificateItem(0);
            // Removing position 0 shifts the rest down by one: B goes from 2 to 1 and C from 3 to
            // 2.
            Assert.Equal(new[] { "1B", "2C" }, certificate.Items.Select(i => i.Idx + i.Title));
        }

        [Fact]
        public void FontSizesLiveInTheRenderingSetup()
        {
            Certificate certificate = new Certificate();
            // Reads FSize1 to FSize13 by reflection, and every one defaults to "10".
            for (int i = 1; i <= 13; i++)
                Assert.Equal("10", typeof(Certificate).GetProperty("FSize" + i).GetValue(certificate));

            certificate.FSize12 = "8";

            Assert.Equal("8", certificate.FSize12);
            Assert.Equal("10", certificate.FSize1);
            // RenderingSetup lists lower-case fSize keys in numeric order as comma-separated
            // key=value pairs, and only fSize12 carries the change.
            Assert.Equal("fSize1=10, fSize2=10, fSize3=10, fSize4=10, fSize5=10, fSize6=10, fSize7=10, fSize8=10, fSize9=10, fSize10=10, fSize11=10, fSize12=8, fSize13=10",
                certificate.RenderingSetup);
        }

        [Fact]
        public void StatusColourAndNumberParts()
        {
            Certificate certificate = new Certificate { Status = (int) CertificateStatus.ISSUED, ReferenceNo = "RUUZ6007000123", BlankNo = 42 };

            // ISSUED maps to green, and status 12 falls back to black.
            Assert.Equal(Color.Green, certificate.CertificateColor);
            certificate.Status = 12;
            Assert.Equal(Color.Black, certificate.CertificateColor);
            // The reference number splits into fixed-width parts of 2, 2, 1, 3 and 6 characters:
            // "RUUZ6007000123" gives RU, UZ, 6, 007, 000123.
            Assert.Equal(new[] { "RU", "UZ", "6", "007", "000123" },
                new[] { certificate.GetRefNoCountry(), certificate.GetRefNoCountryFor(), certificate.GetRefNoYNr(), certificate.GetRefNoTppNr(), certificate.GetRefNoNr() });
            // The blank number is zero-padded to seven digits, so 42 becomes "0000042".
            Assert.Equal("0000042", certificate.GetBlankNo());
        }
    }
}
