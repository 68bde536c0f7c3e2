/*
 * Tests CertificateListAction against a live database session, with the current ARM held in
 * GlobalContextService and certificates stored through CertificateManager. Each test begins with
 * TestDb.Open, which supplies the ARM whose settings produce the expected defaults, such as the
 * expert "tester", the chamber "Палата 7" and the "007" part of reference numbers. Certificates
 * are created through TestDb.Save, changed through the action, and read back after
 * DaoFactory.GetSession().Clear(). Clearing the session matters because it makes findModelById and
 * refresh return stored rows, not the instances the test still holds. The tests share static
 * state, so they depend on the assembly setting that turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalvaTor.Framework.dao.factory;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.model;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.xml.PojoClasses;
using JalvaTor.ST1UZ.action;
using JalvaTor.ST1UZ.manager;
using JalvaTor.ST1UZ.models;
using JalvaTor.ST1UZ.util.xml;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using PojoClasses;
using Xunit;

namespace JalvaTor.ST1UZ.Tests
{
    public class CertificateListActionTests
    {
        /// <summary>
        /// Holds the last digit of the current year, which generated reference numbers embed; in a
        /// year ending in 6 it is "6", so "RUUZ" + Year + "007000001" gives "RUUZ6007000001".
        /// </summary>
        private static readonly string Year = (DateTime.Today.Year % 10).ToString();

        /// <summary>
        /// Clears the session before loading, so the status comes from the database row and not
        /// from the cached instance that DoAction just changed.
        /// </summary>
        private static int StoredStatus(Certificate certificate)
        {
            DaoFactory.GetSession().Clear();
            return CertificateManager.Instance.findModelById(certificate.Id).Status;
        }

        [Fact]
        public void RefreshListsTheCurrentArmsCertificatesOfTheWindowNewestFirst()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate older = TestDb.Save(action, "Болты");
            Certificate newer = TestDb.Save(action, "Гайки");
            Certificate outOfWindow = TestDb.Save(action, "Шайбы");
            // Moves this certificate's creation date four years back so it falls outside the
            // list's date window, even though it belongs to the current ARM.
            outOfWindow.Created = DateTime.Now.AddYears(-4);
            CertificateManager.Instance.updateModel(outOfWindow);
            // Saves one certificate under a second ARM and then restores the first, because
            // refresh lists only the current ARM's certificates.
            GlobalContextService.SetCurrentArm(TestDb.NewArm(8, TestDb.Settings));
            TestDb.Save(new CertificateListAction(), "Винты");
            GlobalContextService.SetCurrentArm(arm);

            IList<Certificate> list = new CertificateListAction().refresh();

            // Newest first, so "Гайки", saved second, comes before "Болты".
            Assert.Equal(new[] { newer.Id, older.Id }, list.Select(c => c.Id));
        }

        [Fact]
        public void SearchByGoodsTitlesKeepsCertificatesWithEachTitle()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate both = TestDb.Save(action, "Подшипники шариковые", "Болты М8");
            TestDb.Save(action, "Подшипники роликовые");

            // With two titles, a certificate is kept only if both of them match its items: the
            // first certificate has both, while the second matches only "Подшипники".
            action.GetExpressions()["CertificateItem.Title"].ExpValue = new List<string> { "Подшипники", "Болты" };

            Assert.Equal(new[] { both.Id }, action.refresh().Select(c => c.Id));
        }

        [Fact]
        public void SearchFiltersByOrTitlesOriginAndTextConditions()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate nuts = TestDb.Save(action, "Гайки");
            Certificate bolts = TestDb.Save(action, "Болты");
            bolts.ForCountry = "РЕСПУБЛИКЕ УЗБЕКИСТАН";
            bolts.Sender = "ООО Ромашка";
            action.SaveCertificateFromEditor(bolts);
            IDictionary<string, Expression> expressions = action.GetExpressions();

            // The Or filter keeps a certificate when any one title matches: "Винты" matches
            // nothing and "Гайки" matches only nuts.
            expressions["CertificateItem.Title.Or"].ExpValue = new List<string> { "Винты", "Гайки" };
            Assert.Equal(new[] { nuts.Id }, CertificateManager.Instance.GetListForSearch(new Scroller<Certificate>(), expressions, new List<SortField>()).RetList.Select(c => c.Id));
            // Each filter is reset to null before the next is set, so the conditions are checked
            // one at a time and not combined.
            expressions["CertificateItem.Title.Or"].ExpValue = null;
            // The test expects origin criterion "П" to match both saved certificates and "Н" to
            // match neither.
            expressions["CertificateItem.Criteria"].ExpValue = "П";
            Assert.Equal(2, CertificateManager.Instance.GetListForExcel(expressions, new List<SortField>()).Count);
            expressions["CertificateItem.Criteria"].ExpValue = "Н";
            Assert.Empty(CertificateManager.Instance.GetListForExcel(expressions, new List<SortField>()));
            expressions["CertificateItem.Criteria"].ExpValue = null;
            // LIKEANY finds a part of the text, EQUALS_IGNORECASE ignores the case.
            expressions["Sender"].ExpValue = "Ромаш";
            // Only bolts was given this sender and country, so nuts drops out under both filters.
            expressions["ForCountry"].ExpValue = "Республике Узбекистан";
            Assert.Equal(new[] { bolts.Id }, action.refresh().Select(c => c.Id));
        }

        [Fact]
        public void GetNewModelNumbersTheCertificateAndFillsDefaults()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();

            // The expected number joins the country code, "UZ", the year digit and "007000001";
            // the blank number is 1 because the table starts empty.
            Certificate certificate = action.GetNewModel("RU");

            Assert.Equal("RUUZ" + Year + "007000001", certificate.ReferenceNo);
            Assert.Equal(1, certificate.BlankNo);
            Assert.Equal("Палата 7", certificate.TppInfo);
            Assert.Equal("tester", certificate.Expert);
            Assert.Equal("Российской Федерации", certificate.MadeIn);
            // A country code that is not known leaves MadeIn empty instead of failing.
            Assert.Equal("", action.GetNewModel("XX").MadeIn);
            // Changing the ARM's settings string changes the next new model: ReferBlankNr=false
            // gives blank number 0, and the Expert entry replaces "tester".
            arm.Settings = "ReferenceNrStart=1;ReferenceNrEnd=999999;ReferBlankNr=false;Expert=Петров";
            Certificate withoutBlank = action.GetNewModel("RU");
            Assert.Equal(0, withoutBlank.BlankNo);
            Assert.Equal("Петров", withoutBlank.Expert);
        }

        [Fact]
        public void GetNewModelByTemplateCopiesItemsWithAFreshNumber()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate template = TestDb.Save(action, "Болты", "Гайки");
            // The template is issued first, so it keeps sequence 000001 and the copy takes 000002.
            action.DoAction(template, (int) CertificateStatus.ISSUED, "tester", template.Arm);

            Certificate copy = action.GetNewModelByTemplate(template.Id, "KZ");

            Assert.Equal((int) CertificateStatus.CREATED, copy.Status);
            Assert.Equal(new[] { "Болты", "Гайки" }, copy.Items.Select(i => i.Title));
            Assert.Equal("KZUZ" + Year + "007000002", copy.ReferenceNo);
            // MadeIn keeps the template's value and is not taken from the "KZ" code passed in.
            Assert.Equal("Российской Федерации", copy.MadeIn);
            // An id with no stored certificate gives null.
            Assert.Null(action.GetNewModelByTemplate(999, "RU"));
            // Once the template is corrupted, its reference number is free again, so the copy
            // reuses it.
            action.DoAction(template, (int) CertificateStatus.CORRUPTED, "tester", template.Arm);
            Assert.Equal(template.ReferenceNo, action.GetNewModelByTemplate(template.Id, "RU").ReferenceNo);
        }

        [Fact]
        public void SaveCertificateFromEditorCreatesThenUpdatesTheRow()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate certificate = action.GetNewModel("RU");
            // Both items are inserted at index 0, so "Гайки" ends up before "Болты", and the
            // stored Idx values 0 and 1 follow that order.
            certificate.InsertCertificateItem(0).Title = "Болты";
            certificate.InsertCertificateItem(0).Title = "Гайки";

            action.SaveCertificateFromEditor(certificate);
            Assert.NotEqual(0, certificate.Id);
            Assert.True(certificate.Created > DateTime.Now.AddMinutes(-1));
            // The first save sets only Created; Modified is set by the second save, which updates
            // the same row rather than adding a new one.
            Assert.Null(certificate.Modified);
            certificate.Comment = "исправлено";
            action.SaveCertificateFromEditor(certificate);

            DaoFactory.GetSession().Clear();
            Certificate stored = Assert.Single(action.refresh());
            Assert.Equal(certificate.Id, stored.Id);
            Assert.Equal("исправлено", stored.Comment);
            Assert.NotNull(stored.Modified);
            Assert.Equal(new[] { "0:Гайки", "1:Болты" }, stored.Items.Select(i => i.Idx + ":" + i.Title));
        }

        [Fact]
        public void DoActionChangesTheStoredStatus()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate certificate = action.GetNewModel("RU");

            // Issuing also records the acting expert as IssueExpert.
            action.DoAction(certificate, (int) CertificateStatus.ISSUED, "Петров", arm);
            Assert.Equal((int) CertificateStatus.ISSUED, StoredStatus(certificate));
            Assert.Equal("Петров", CertificateManager.Instance.findModelById(certificate.Id).IssueExpert);
            foreach (CertificateStatus status in new[] { CertificateStatus.CANCELED, CertificateStatus.CORRUPTED, CertificateStatus.EXIST })
            {
                certificate = CertificateManager.Instance.findModelById(certificate.Id);
                // For each of these statuses, DoAction returns the same instance it was given.
                Assert.Same(certificate, action.DoAction(certificate, (int) status, "Сидоров", arm));
                Assert.Equal((int) status, StoredStatus(certificate));
            }
            // Moving back to DRAFT from the statuses above gives null instead of a certificate.
            Assert.Null(action.DoAction(certificate, (int) CertificateStatus.DRAFT, "Сидоров", arm));
        }

        [Fact]
        public void DoActionRefusesNumbersUsedByAnotherCertificate()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate first = TestDb.Save(action);
            Certificate second = TestDb.Save(action);
            // The check runs when the certificate is issued, not when it is saved: saving a
            // clashing blank number succeeds and DoAction throws.
            second.BlankNo = first.BlankNo;
            action.SaveCertificateFromEditor(second);
            Assert.Equal("error_certificate_validate_blankNo_exsist",
                Assert.Throws<AppValidateException>(() => action.DoAction(second, (int) CertificateStatus.ISSUED, "tester", arm)).Message);

            // Clearing the blank number removes the first clash, so the next DoAction reaches the
            // reference-number check.
            second.BlankNo = 0;
            second.ReferenceNo = first.ReferenceNo;
            action.SaveCertificateFromEditor(second);
            Assert.Equal("error_certificate_validate_referenceNo_exsist",
                Assert.Throws<AppValidateException>(() => action.DoAction(second, (int) CertificateStatus.ISSUED, "tester", arm)).Message);

            // A corrupted certificate's number may be reissued.
            Certificate corrupted = TestDb.Save(action);
            action.DoAction(corrupted, (int) CertificateStatus.CORRUPTED, "tester", arm);
            second.ReferenceNo = corrupted.ReferenceNo;
            action.SaveCertificateFromEditor(second);
            action.DoAction(second, (int) CertificateStatus.ISSUED, "tester", arm);
            Assert.Equal((int) CertificateStatus.ISSUED, StoredStatus(second));
        }

        [Fact]
        public void GetCodeByTitleFindsTheCountryByItsCase()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();

            // The title is looked up in the "Titlep" form, so the same country in another
            // grammatical form is not found and gives null.
            Assert.Equal("RU", action.GetCodeByTitle("Российской Федерации", "Titlep"));
            Assert.Null(action.GetCodeByTitle("Российская Федерация", "Titlep"));
            // A case name the action does not accept throws an AppException whose message is the
            // key shown.
            Assert.Equal("error_coda_define_titlebycode",
                Assert.Throws<AppException>(() => action.GetCodeByTitle("Российской Федерации", "Genitive")).Message);
        }

        [Fact]
        public void IsEmptyCertificateTableBeforeAndAfterASave()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();

            Assert.True(action.IsEmptyCertificateTable(arm));
            TestDb.Save(action);
            Assert.False(action.IsEmptyCertificateTable(arm));
        }

        [Fact]
        public void DeleteCertificatesRemovesTheArmsOlderCertificatesWithTheirItems()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate old = TestDb.Save(action, "Болты");
            // Taken between the two saves, so old was created before the cut-off and recent after
            // it.
            DateTime cleanDate = DateTime.Now;
            Certificate recent = TestDb.Save(action, "Гайки");
            GlobalContextService.SetCurrentArm(TestDb.NewArm(8, TestDb.Settings));
            Certificate otherArms = TestDb.Save(new CertificateListAction(), "Винты");
            GlobalContextService.SetCurrentArm(arm);
            // The other ARM's certificate is backdated before the cut-off, yet it must survive,
            // because the deletion covers only the ARM passed in.
            otherArms.Created = cleanDate.AddDays(-1);
            CertificateManager.Instance.updateModel(otherArms);

            action.DeleteCertificates(arm, cleanDate);

            DaoFactory.GetSession().Clear();
            Assert.Null(CertificateManager.Instance.findModelById(old.Id));
            Assert.NotNull(CertificateManager.Instance.findModelById(recent.Id));
            Assert.NotNull(CertificateManager.Instance.findModelById(otherArms.Id));
            // The deleted certificate's items go with it, and the other two certificates keep
            // theirs.
            Assert.Equal(new[] { "Гайки", "Винты" }, DaoFactory.GetSession().QueryOver<CertificateItem>().List().Select(i => i.Title));
        }

        [Fact]
        public void CreateArchiveWritesAPackageThatOnlyTheArmsKeyOpens()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate certificate = TestDb.Save(action, "Болты", "Гайки");
            // A unique temporary file name keeps separate runs from reading each other's archives.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");

            action.CreateArchive(path, CertificateType.ST1UZ);

            // The package is opened with the same ARM's key, and each read certificate is tied to
            // that ARM instance.
            CertificatePackage package = XmlParser.ParseCertificatePackage(path, arm, "certificates.xsd");
            Certificate read = Assert.Single(package.certificates);
            Assert.Equal(certificate.ReferenceNo, read.ReferenceNo);
            // Compared by date, since the read certificate's Created holds only the date part.
            Assert.Equal(certificate.Created.Date, read.Created);
            Assert.Same(arm, read.Arm);
            Assert.Equal(new[] { "Болты", "Гайки" }, read.Items.Select(i => i.Title));
            // An ARM whose armKey differs cannot open the package, and parsing throws with a key
            // that ends in the schema name.
            Arm otherKey = new Arm { ArmIcod = new ArmIcod { IcodInfo = new IcodInfo { armKey = "other" } } };
            Assert.Equal("error_readingXml_certificates.xsd",
                Assert.Throws<AppParseException>(() => XmlParser.ParseCertificatePackage(path, otherKey, "certificates.xsd")).Message);
        }

        [Fact]
        public void SimDocumentPrepareFillsTheDraft()
        {
            Arm arm = TestDb.Open();

            // The prepared draft takes the current ARM, the given blank and reference numbers, and
            // the ARM's default chamber and expert.
            Certificate certificate = new CertificateListAction().SimDocumentPrepare(new Certificate(), 42, "RUUZ6007000042", CertificateType.ST1UZ);

            Assert.Same(arm, certificate.Arm);
            Assert.Equal(42, certificate.BlankNo);
            Assert.Equal("RUUZ6007000042", certificate.ReferenceNo);
            Assert.Equal(12, certificate.Status);
            Assert.Equal("Палата 7", certificate.TppInfo);
            Assert.Equal("tester", certificate.Expert);
        }

        [Fact]
        public void ReferenceNumberRangesAreCheckedAndUsedUp()
        {
            Arm arm = TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            // Before any save, numbers 1 to 2 are free; the range 100 to 100 and the reversed
            // range 5 to 1 are refused with an exception instead of returning false.
            Assert.True(action.IsFreeReferenceNrInRange(arm, 1, 2));
            Assert.Throws<ReferenceNrGenerateException>(() => action.IsFreeReferenceNrInRange(arm, 100, 100));
            Assert.Throws<ReferenceNrGenerateException>(() => action.IsFreeReferenceNrInRange(arm, 5, 1));

            // Narrowing the ARM's range to 1..2 and saving twice uses up both numbers, so that
            // range is no longer free, 3..4 still is, and GetNewModel throws the exhausted key.
            arm.Settings = "ReferenceNrStart=1;ReferenceNrEnd=2";
            TestDb.Save(action);
            TestDb.Save(action);

            Assert.False(action.IsFreeReferenceNrInRange(arm, 1, 2));
            Assert.True(action.IsFreeReferenceNrInRange(arm, 3, 4));
            Assert.Equal("error_referencenr_range_exhausted",
                Assert.Throws<ReferenceNrGenerateException>(() => action.GetNewModel("RU")).Message);
        }

        [Fact]
        public void GetRelatedCertificatesFindsLinkedCertificates()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate original = TestDb.Save(action);
            Certificate duplicate = TestDb.Save(action);
            // One certificate is linked to the original through DuplicateFor and another through
            // ReplacedBy, while the fourth certificate saved below is not linked at all.
            duplicate.DuplicateFor = original.ReferenceNo;
            action.SaveCertificateFromEditor(duplicate);
            Certificate replacement = TestDb.Save(action);
            original.ReplacedBy = replacement.ReferenceNo;
            action.SaveCertificateFromEditor(original);
            TestDb.Save(action);

            // The result is read through getList, so this call fills the action's list instead of
            // returning one; the ids are sorted only to make the comparison independent of order.
            action.GetRelatedCertificates(original);

            Assert.Equal(new[] { duplicate.Id, replacement.Id }, action.getList().Select(c => c.Id).OrderBy(id => id));
        }

        [Fact]
        public void CreateDuplicateCertificateCopiesWithNewNumbers()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate original = TestDb.Save(action, "Болты");

            // The original took number 000001 and blank 1, so the duplicate gets 000002 and blank
            // 2; its Id of 0 shows it has not been saved yet.
            Certificate duplicate = action.CreateDuplicateCertificate(original.Id, "RU");

            Assert.Equal(original.ReferenceNo, duplicate.DuplicateFor);
            Assert.Equal("RUUZ" + Year + "007000002", duplicate.ReferenceNo);
            Assert.Equal(2, duplicate.BlankNo);
            Assert.Equal(0, duplicate.Id);
            Assert.Equal("Болты", Assert.Single(duplicate.Items).Title);
        }

        [Fact]
        public void ImportCertificateFromExcelAddsItemsAndReportsSkippedRows()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Товары");
            // The first row is a header, the row with an empty name is skipped, and the others
            // become items with the second column as Origin.
            string[][] rows = { new[] { "Наименование", "Происхождение" }, new[] { "Болты", "П" }, new[] { "", "П" }, new[] { "Гайки", "Д" } };
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                row.CreateCell(0).SetCellValue(rows[i][0]);
                row.CreateCell(1).SetCellValue(rows[i][1]);
            }
            using (FileStream stream = File.Create(path))
                workbook.Write(stream);

            Certificate certificate = new CertificateListAction().ImportCertificateFromExcel(path, new Certificate());

            Assert.Equal(new[] { "Болты:П", "Гайки:Д" }, certificate.Items.Select(i => i.Title + ":" + i.Origin));
            Assert.Equal(2, certificate.ExcelImportResult.ItemCount);
            // The skipped row is the third sheet row, index 2 from zero, and it is reported as 3.
            Assert.Equal(new List<int> { 3 }, certificate.ExcelImportResult.SkippedRows);
        }

        [Fact]
        public void GetListForExcelReturnsTheFilteredList()
        {
            TestDb.Open();
            CertificateListAction action = new CertificateListAction();
            Certificate bolts = TestDb.Save(action, "Болты");
            TestDb.Save(action, "Гайки");

            // The partial title "Бол" matches "Болты" but not "Гайки", and GetListForExcel applies
            // the same filter as the list.
            action.GetExpressions()["CertificateItem.Title"].ExpValue = new List<string> { "Бол" };

            Assert.Equal(new[] { bolts.Id }, action.GetListForExcel().Select(c => c.Id));
        }
    }
}
