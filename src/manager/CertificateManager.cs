/*
 * Stores certificates through the single NHibernate session that DaoFactory keeps. Every query
 * starts from Certificates(), and saves go through createModel or updateModel, which first point
 * each item back at its certificate. Reference numbers join a country code, "UZ", the year digit,
 * the chamber's three-digit index and a six-digit sequence found by scanning the stored numbers.
 * The status methods set a status and an expert and then update the row. Searches filter the goods
 * in memory after the criteria query, and CreateArchive serializes one type's certificates into a
 * password-protected zip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using JalvaTor.Framework.dao.factory;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.ST1UZ.models;
using NHibernate;
using NHibernate.Criterion;
using Expression = JalvaTor.Framework.util.Expression;

namespace JalvaTor.ST1UZ.manager
{
    /// <summary>
    /// Certificates in the database: numbering, status changes, searches and the certificate
    /// package. No server is involved; "online" is the database here.
    /// </summary>
    public class CertificateManager : AbstractModelManager<Certificate>, ICertificateManager
    {
        /// <summary>
        /// One shared instance; it has no fields of its own, so all state lives in the session.
        /// </summary>
        public static readonly CertificateManager Instance = new CertificateManager();

        /// <summary>
        /// XML attribute names of date fields; CreateArchive drops them from a row when their value
        /// is empty.
        /// </summary>
        private static readonly string[] DateAttributes = { "created", "modified", "actDate" };

        /// <summary>
        /// Each call builds a new criteria on the same session, so restrictions added by one caller
        /// never leak into another.
        /// </summary>
        private static ICriteria Certificates()
        {
            return DaoFactory.GetSession().CreateCriteria<Certificate>();
        }

        public override void createModel(Certificate certificate)
        {
            // Created is generated at creation.
            certificate.Created = DateTime.Now;
            // Linking comes before the base save so that each item row is written with its
            // certificate reference.
            LinkItems(certificate);
            base.createModel(certificate);
        }

        public override void updateModel(Certificate certificate)
        {
            LinkItems(certificate);
            base.updateModel(certificate);
        }

        // Items read from XML have no certificate yet.
        private static void LinkItems(Certificate certificate)
        {
            foreach (CertificateItem item in certificate.Items)
                item.Certificate = certificate;
        }

        /// <summary>
        /// The largest sequence number of this year's and this chamber's reference numbers that
        /// lies in the range, plus one; the range's start when there is none.
        /// </summary>
        public int GenerateNextReferenceNr(Arm arm, int refNrStart, int refNrEnd)
        {
            int next = refNrStart;
            // In LIKE each "_" matches one character, so the four wildcards skip the four
            // characters before the year digit. For year 2025 and Idx 7 the prefix is "____5007".
            string prefix = "____" + DateUtil.GetLastNumOfYear() + arm.Tpp.Idx.ToString("000");
            IList<string> referenceNos = Certificates().Add(Restrictions.Like("ReferenceNo", prefix, MatchMode.Start))
                .SetProjection(Projections.Property("ReferenceNo")).List<string>();
            foreach (string referenceNo in referenceNos)
            {
                int nr;
                // Substring(8) is the six-digit sequence. The list is unordered, but next only
                // rises, so the result is the largest in-range number plus one. For start 100, end
                // 199 and stored sequences 105, 150 and 250, next becomes 106, then 151; 250 is
                // out of range and ignored, giving 151.
                if (int.TryParse(referenceNo.Substring(8), out nr) && nr >= next && nr <= refNrEnd)
                    next = nr + 1;
            }
            return next;
        }

        public string GenerateReferenceNr(Arm arm, string countryIssued, int refNrStart, int refNrEnd)
        {
            int nr = GenerateNextReferenceNr(arm, refNrStart, refNrEnd);
            // If refNrEnd itself is already used, next is refNrEnd + 1 and the range is exhausted.
            if (nr > refNrEnd)
                throw new ReferenceNrGenerateException("error_referencenr_range_exhausted");
            // The sequence is zero-padded to six digits, so 151 becomes "000151", and parsing from
            // index 8 in GenerateNextReferenceNr reads it back.
            return countryIssued + "UZ" + DateUtil.GetLastNumOfYear() + arm.Tpp.Idx.ToString("000") + nr.ToString("000000");
        }

        public int GenerateBlankNr(Arm arm)
        {
            // Max over this ARM's blank numbers is null when it has no certificates, so the first
            // blank number is 1.
            int? max = Certificates().Add(Restrictions.Eq("Arm", arm)).SetProjection(Projections.Max("BlankNo")).UniqueResult<int?>();
            return (max ?? 0) + 1;
        }

        /// <summary>Blank number 0 is always unique.</summary>
        public bool CheckUniqueBlankNo(int blankNo, bool isNew)
        {
            if (blankNo == 0)
                return true;
            int count = Certificates().Add(Restrictions.Eq("BlankNo", blankNo)).SetProjection(Projections.RowCount()).UniqueResult<int>();
            return IsUnique(count, isNew);
        }

        /// <summary>Corrupted certificates are left out: a voided number may be reissued.</summary>
        public bool CheckUniqueReferenceNo(string referenceNo, string tppIdx, bool isNew)
        {
            // The chamber is matched in memory against the formatted index, so tppIdx must be
            // three digits, such as "007".
            int count = Certificates().Add(Restrictions.Eq("ReferenceNo", referenceNo))
                .Add(Restrictions.Not(Restrictions.Eq("Status", (int) CertificateStatus.CORRUPTED)))
                .List<Certificate>().Count(c => c.Arm.Tpp.Idx.ToString("000") == tppIdx);
            return IsUnique(count, isNew);
        }

        // A new certificate may find no other; a saved one finds itself.
        private static bool IsUnique(int count, bool isNew)
        {
            // For a saved certificate a count of 1 is itself; for a new one any match is a clash.
            return count <= (isNew ? 0 : 1);
        }

        public Certificate DoIssueOnline(Certificate certificate, string expert, Arm arm, CertificateStatus oldStatus)
        {
            certificate.Status = (int) CertificateStatus.ISSUED;
            certificate.IssueExpert = expert;
            // Id 0 marks an unsaved certificate, and createModel also stamps its Created time.
            if (certificate.Id == 0)
                createModel(certificate);
            else
                updateModel(certificate);
            return certificate;
        }

        public Certificate DoCancel(Certificate certificate, string expert, Arm arm)
        {
            return ChangeStatus(certificate, CertificateStatus.CANCELED, expert);
        }

        public Certificate DoCorrupt(Certificate certificate, string expert, Arm arm)
        {
            return ChangeStatus(certificate, CertificateStatus.CORRUPTED, expert);
        }

        public Certificate DoIssueReturnOnline(Certificate certificate, string expert, Arm arm, CertificateStatus oldStatus)
        {
            return ChangeStatus(certificate, CertificateStatus.EXIST, expert);
        }

        private Certificate ChangeStatus(Certificate certificate, CertificateStatus status, string expert)
        {
            certificate.Status = (int) status;
            certificate.ModifierExpert = expert;
            updateModel(certificate);
            return certificate;
        }

        /// <summary>Deletes the ARM's certificates created before the date, with their items.</summary>
        public void DeleteCertificates(Arm arm, DateTime cleanDate)
        {
            InTransaction(session =>
            {
                foreach (Certificate certificate in Certificates().Add(Restrictions.Eq("Arm", arm)).Add(Restrictions.Lt("Created", cleanDate)).List<Certificate>())
                    session.Delete(certificate);
            });
        }

        /// <summary>
        /// Other certificates with the same reference number or linked to it as duplicate or
        /// replacement, either way round.
        /// </summary>
        public IList<Certificate> GetRelatedCertificates(Certificate certificate)
        {
            // Empty link fields are dropped so they cannot match certificates whose fields are
            // equally empty.
            string[] numbers = new[] { certificate.ReferenceNo, certificate.DuplicateFor, certificate.HasDuplicate, certificate.ReplacedBy, certificate.ReplacementFor }
                .Where(number => !string.IsNullOrEmpty(number)).ToArray();
            Disjunction linked = Restrictions.Disjunction();
            linked.Add(Restrictions.In("ReferenceNo", numbers));
            foreach (string field in new[] { "DuplicateFor", "HasDuplicate", "ReplacedBy", "ReplacementFor" })
                linked.Add(Restrictions.Eq(field, certificate.ReferenceNo));
            // The certificate itself is excluded by Id, since its own ReferenceNo is in the list.
            return Certificates().Add(linked).Add(Restrictions.Not(Restrictions.IdEq(certificate.Id))).List<Certificate>();
        }

        /// <summary>A CREATED copy of the certificate that names it as the original, or null.</summary>
        public Certificate GetDuplicateCertificate(int id)
        {
            Certificate original = findModelById(id);
            if (original == null)
                return null;
            Certificate duplicate = original.Clone();
            duplicate.Status = (int) CertificateStatus.CREATED;
            // Once saved, the copy's DuplicateFor puts the original's number into
            // GetRelatedCertificates' search.
            duplicate.DuplicateFor = original.ReferenceNo;
            return duplicate;
        }

        /// <summary>
        /// The list query, then only certificates whose items match the goods filters: each
        /// "CertificateItem.Title" text begins an item's title, one "CertificateItem.Title.Or" text
        /// does, and "CertificateItem.Criteria" begins an item's origin.
        /// </summary>
        public Scroller<Certificate> GetListForSearch(Scroller<Certificate> scroller, IDictionary<string, Expression> expressions, IList<SortField> sortFields)
        {
            IList allTitles = (IList) GetValue(expressions, "CertificateItem.Title");
            IList anyTitles = (IList) GetValue(expressions, "CertificateItem.Title.Or");
            string origin = (string) GetValue(expressions, "CertificateItem.Criteria");
            // The whole filtered list is loaded, then narrowed in memory, and RetList is replaced.
            // An empty "Title" list passes every certificate, because All over nothing is true.
            // Matching ignores case: "ap" begins "Apple".
            scroller.RetList = CreateCriteria(expressions, sortFields).List<Certificate>().Where(certificate =>
                (allTitles == null || allTitles.Cast<string>().All(text => HasItemBeginning(certificate, text, item => item.Title)))
                && (anyTitles == null || anyTitles.Count == 0 || anyTitles.Cast<string>().Any(text => HasItemBeginning(certificate, text, item => item.Title)))
                && (string.IsNullOrEmpty(origin) || HasItemBeginning(certificate, origin, item => item.Origin))).ToList();
            return scroller;
        }

        public IList<Certificate> GetListForExcel(IDictionary<string, Expression> expressions, IList<SortField> sortFields)
        {
            // A fresh scroller is used only to carry the list back.
            return GetListForSearch(new Scroller<Certificate>(), expressions, sortFields).RetList;
        }

        private static object GetValue(IDictionary<string, Expression> expressions, string name)
        {
            Expression expression;
            // A filter name with no entry counts as no filter.
            return expressions.TryGetValue(name, out expression) ? expression.ExpValue : null;
        }

        private static bool HasItemBeginning(Certificate certificate, string text, Func<CertificateItem, string> field)
        {
            // Items with a null field never match; an empty text matches any item whose field is
            // non-null.
            return certificate.Items.Any(item => field(item) != null && field(item).StartsWith(text, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes the ARM's certificates of the type as a zip protected by the ARM's key: one entry
        /// holding a "certificates" element with a "row" per certificate.
        /// </summary>
        public void CreateArchive(Arm arm, string uploadPath, CertificateType type)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Certificate));
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the serializer from adding xmlns
            // attributes to each row.
            noNamespaces.Add("", "");
            // File.Create replaces any file already at that path.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(uploadPath)))
            {
                // With a password, SharpZipLib encrypts the entry; LoadXmlFromDecrypteZipFile
                // opens it with the same key.
                zip.Password = arm.ArmIcod.IcodInfo.armKey;
                zip.PutNextEntry(new ZipEntry("certificates.xml"));
                // No byte-order mark is written. CloseOutput false keeps the zip stream open after
                // the XML writer is disposed, so the outer using can finish the archive.
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
                using (XmlWriter writer = XmlWriter.Create(zip, settings))
                {
                    writer.WriteStartElement("certificates");
                    foreach (Certificate certificate in Certificates().Add(Restrictions.Eq("Arm", arm)).List<Certificate>())
                    {
                        // The type is checked in memory, after all of the ARM's certificates are
                        // loaded.
                        if (certificate.CertificateType != type)
                            continue;
                        // Each certificate is serialized into its own document first so that its
                        // empty date attributes can be removed before the root is copied into the
                        // package.
                        XDocument row = new XDocument();
                        using (XmlWriter rowWriter = row.CreateWriter())
                            serializer.Serialize(rowWriter, certificate, noNamespaces);
                        // An unset date is written as ""; the reader parses every date it finds,
                        // so those are left out.
                        row.Root.Attributes().Where(attribute => attribute.Value == "" && DateAttributes.Contains(attribute.Name.LocalName)).Remove();
                        row.Root.WriteTo(writer);
                    }
                    // This closes the "certificates" element; disposing the writer flushes it
                    // before the zip is closed.
                    writer.WriteEndElement();
                }
            }
        }
    }
}
