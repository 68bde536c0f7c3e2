/*
 * Holds one certificate record that NHibernate maps to the CERTIFICATE table and XmlSerializer
 * writes as a "row" element, together with its ordered list of CertificateItem lines. Persisted
 * DateTime values have string-typed XML twins formatted as dd.MM.yyyy. Thirteen fSizeN attributes
 * are read from and written back into the single comma-separated RenderingSetup string through
 * MultiString. The Created and Modified setters both write createdModified, and a real Modified
 * value takes precedence once set. Items are added, inserted and removed through helpers that set
 * each item's back-reference and renumber Idx, the column the item bag is ordered by, while the
 * IDataErrorInfo indexer checks one field at a time for editing forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using NHibernate.Mapping.Attributes;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.attribute;
using JalvaTor.Framework.util.enumeration;
using JalvaTor.ST1UZ.util.npoi;
using CollectionLazy = NHibernate.Mapping.Attributes.CollectionLazy;

namespace JalvaTor.ST1UZ.models
{
    /// <summary>
    /// Lazy = false makes NHibernate load Certificate rows as real objects rather than proxies, and
    /// the XmlRoot name "row" is the element a serialized certificate gets.
    /// </summary>
    [Class(Table = "CERTIFICATE", NameType = typeof(Certificate), Lazy = false)]
    [System.Xml.Serialization.XmlRoot("row")]
    public class Certificate : AbstractModel, IDataErrorInfo
    {
        /// <summary>
        /// Sets a new certificate's defaults: type ST1UZ, status DRAFT stored as its int value, an
        /// empty item list, and a RenderingSetup string holding keys fSize1 through fSize13, each
        /// set to 10, which the FSizeN properties read and rewrite.
        /// </summary>
        public Certificate()
        {
            certificateType = CertificateType.ST1UZ;
            status = (int) CertificateStatus.DRAFT;
            // The list has to exist before AddCertificateItem, InsertCertificateItem or the
            // CertItems getter run, since they use it without a null check.
            items = new List<CertificateItem>();
            renderingSetup =
                "fSize1=10, fSize2=10, fSize3=10, fSize4=10, fSize5=10, fSize6=10, fSize7=10, fSize8=10, fSize9=10, fSize10=10, fSize11=10, fSize12=10, fSize13=10";
        }

        /*
         * id сертификата, не отображать в странице
         */
        [XmlIgnore]
        [Id(0, Name = "Id", Column = "ID", TypeType = typeof (int))]
        [Generator(1, Class = "increment")]
        public virtual int Id
        {
            get { return id; }
            set { id = value; }
        }
        
        /*
         * АРМ - Разрешения
         */
        [XmlIgnore]
        [ManyToOne(0, Column = "ARM", NotNull = true, ClassType = typeof (Arm))]
        public virtual Arm Arm
        {
            get { return arm; }
            set { arm = value; }
        }
        
        /// <summary>
        /// Stored as the int value of CertificateStatus; the CertificateStatus and CertificateColor
        /// properties convert it back on each read.
        /// </summary>
        [CriterionElement(Condition.EQUALS)]
        [XmlAttribute("status")]
        [Property(0, Column = "STATUS")]
        public virtual int Status
        {
            get { return status; }
            set { status = value; }
        }

        /*
         * Дата создания сертификата. Авто генерация при создании
         */
        [CriterionElement(Condition.BIGGER_EQUALTHAN, expressionName = "CreatedFrom")]
        [CriterionElement(Condition.SMALLER_EQUALTHAN, expressionName = "CreatedTo")]
        [Property(0, Column = "CREATED")]
        [XmlIgnore]
        public virtual DateTime Created
        {
            get { return created; }
            // Assigning Created also moves createdModified to the same value, but only while no
            // real modification date is present (Modified null or DateTime.MinValue). Example:
            // with Created on day 5 and Modified on day 10, createdModified ends as day 10
            // whichever of the two setters runs first, because Created no longer overwrites once
            // Modified holds a date.
            set
            {
                created = value;
                if (!modified.HasValue || modified == DateTime.MinValue)
                    createdModified = created;
            }
        }
        [CriterionElement(Condition.EQUALS)]
        [XmlAttribute("blankNo")]
        [Property(0, Column = "BLANKNO")]
        public virtual int BlankNo
        {
            get { return blankNo; }
            set { blankNo = value; }
        }

        /// <summary>
        /// Pads the blank number with leading zeros to seven digits, so 4521 becomes "0004521";
        /// numbers with more than seven digits are printed in full.
        /// </summary>
        public string GetBlankNo()
        {
            return blankNo.ToString("0000000");
        }

        /*
         * Номер сертификата
         */
        [CriterionElement(Condition.LIKE, expressionName = "ReferenceNo")]
        [XmlAttribute("referenceNo")]
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "RefRR")]
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "RefCC")]
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "RefYear")]        
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "RefNoTppNr")]        
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "RefNoNr")]
        [Property(0, Column = "REFERENCENO", Length = 14)]
        public virtual string ReferenceNo
        {
            // The GetRefNo getters below cut this value at fixed positions; for "AABB7123456789",
            // the 14 characters the column allows, they return "AA", "BB", "7", "123" and
            // "456789".
            get { return referenceNo; }
            set { referenceNo = value; }
        }

        /// <summary>
        /// Each GetRefNo getter returns "" for null or empty, but a non-empty value shorter than
        /// the end of its slice makes Substring throw ArgumentOutOfRangeException, for example a
        /// 3-character value in GetRefNoCountryFor.
        /// </summary>
        public string GetRefNoCountry()
        {
            return !string.IsNullOrEmpty(referenceNo) ? referenceNo.Substring(0, 2) : "";
        }

        public string GetRefNoCountryFor()
        {
            return !string.IsNullOrEmpty(referenceNo) ? referenceNo.Substring(2, 2) : "";
        }

        public string GetRefNoYNr()
        {
            return !string.IsNullOrEmpty(referenceNo) ? referenceNo.Substring(4, 1) : "";
        }

        public string GetRefNoTppNr()
        {
            return !string.IsNullOrEmpty(referenceNo) ? referenceNo.Substring(5, 3) : "";
        }

        public string GetRefNoNr()
        {
            // Substring(8) takes everything from position 8 to the end, so the length follows the
            // input: a value of exactly 8 characters gives "" and a shorter one throws.
            return !string.IsNullOrEmpty(referenceNo) ? referenceNo.Substring(8) : "";
        }

        [CriterionElement(Condition.LIKEANY)]
        [XmlAttribute("expert")]
        [Property(0, Column = "EXPERT", Length = 100)]
        public virtual string Expert { get; set; }

        /*
         * Дата изменения сертификата. Авто генерация при создании
         */
        [XmlIgnore]
        [Property(0, Column = "MODIFIED")]
        public virtual DateTime? Modified
        {
            get { return modified; }
            // Only a real date (not null and not DateTime.MinValue) is copied into
            // createdModified; setting null, as Clone does, leaves the previous activity date in
            // place.
            set
            {
                modified = value;
                if (modified.HasValue && modified != DateTime.MinValue)
                    createdModified = modified.Value;
            }
        }

        [XmlAttribute("modifierExpert")]
        [Property(0, Column = "MODIFIEREXPERT", Length = 100)]
        [CriterionElement(Condition.LIKEANY)]
        public virtual string ModifierExpert
        {
            get { return modifierExpert; }
            set { modifierExpert = value; }
        }

        [XmlAttribute("modificationComment")]
        [Property(0, Column = "MODIFICATIONCOMMENT", Length = 1000)]
        public virtual string ModificationComment { get; set; }

        /// <summary>
        /// These four link columns share the 14-character length of REFERENCENO; Clone clears all
        /// of them so a copy starts without links.
        /// </summary>
        [XmlAttribute("hasDuplicate")]
        [Property(0, Column = "HASDUPLICATE", Length = 14)]
        public virtual string HasDuplicate { get; set; }

        [XmlAttribute("duplicateFor")]
        [Property(0, Column = "DUPLICATEFOR", Length = 14)]
        public virtual string DuplicateFor { get; set; }

        [XmlAttribute("replacedBy")]
        [Property(0, Column = "REPLACEDBY", Length = 14)]
        public virtual string ReplacedBy { get; set; }

        [XmlAttribute("replacementFor")]
        [Property(0, Column = "REPLACEMENTFOR", Length = 14)]
        public virtual string ReplacementFor { get; set; }

        /// <summary>
        /// Kept out of XML as a DateTime; IssuedCert carries it as text instead, and Declaration is
        /// handled the same way through DeclarationCert.
        /// </summary>
        [XmlIgnore]
        [Property(0, Column = "ISSUED")]
        public virtual DateTime Issued
        {
            get { return issued; }
            set { issued = value; }
        }

        [XmlIgnore]
        [Property(0, Column = "DECLARATION")]
        public virtual DateTime Declaration
        {
            get { return declaration; }
            set { declaration = value; }
        }

        [XmlAttribute("issueExpert")]
        [Property(0, Column = "ISSUEEXPERT", Length = 100)]
        public virtual string IssueExpert { get; set; }

        [XmlAttribute("comment")]
        [Property(0, Column = "COMMENT", Length = 1000)]
        public virtual string Comment { get; set; }

        [CriterionElement(Condition.LIKEANY)]
        [XmlAttribute("sender")]
        [Property(0, Column = "SENDER", Length = 1500)]
        public virtual string Sender { get; set; }

        [XmlIgnore]
        [CriterionElement(Condition.LIKEANY)]
        [Property(0, Column = "EXPORTER", Length = 1024)]
        public virtual string Exporter { get; set; }

        [CriterionElement(Condition.LIKEANY)]
        [XmlAttribute("recipient")]
        [Property(0, Column = "RECIPIENT", Length = 1500)]
        public virtual string Recipient { get; set; }

        [XmlIgnore]
        [CriterionElement(Condition.LIKEANY)]
        [Property(0, Column = "IMPORTER", Length = 1024)]
        public virtual string Importer { get; set; }

        [XmlAttribute("transport")]
        [Property(0, Column = "TRANSPORT", Length = 1000)]
        public virtual string Transport { get; set; }

        [CriterionElement(Condition.LIKEANY)]
        [XmlAttribute("supportInfo")]
        [Property(0, Column = "SUPPORTINFO", Length = 1200)]
        public virtual string SupportInfo { get; set; }

        [XmlAttribute("madeIn")]
        [Property(0, Column = "MADEIN", Length = 100)]
        public virtual string MadeIn { get; set; }

        [XmlAttribute("tppInfo")]
        [Property(0, Column = "TPPINFO", Length = 500)]
        public virtual string TppInfo { get; set; }

        /*
         * Наименование страны получателя
         */
        [CriterionElement(Condition.EQUALS_IGNORECASE)]
        [Property(0, Column = "FORCOUNTRY", Length = 100)]
        [XmlAttribute("forCountry")]
        public virtual string ForCountry { get; set; }

        [Property(0, Column = "DECLARATORFIO", Length = 100)]
        [XmlAttribute("declaratorFio")]
        public virtual string DeclaratorFio { get; set; }

        /// <summary>
        /// RenderingSetup is the persisted form of the fSizeN values; it is excluded from XML,
        /// where each key travels as its own attribute.
        /// </summary>
        [Property(0, Column = "RENDERINGSETUP")]
        [XmlIgnore]
        public virtual string RenderingSetup
        {
            get { return renderingSetup; }
            set { renderingSetup = value; }
        }

        /// <summary>
        /// Inverse = true means NHibernate writes each item's CERTIFICATE foreign key from the
        /// item's own Certificate reference, so every item placed in this list needs Certificate
        /// pointing back here. all-delete-orphan deletes items removed from the list, and IDX gives
        /// the load order. Extra laziness lets NHibernate answer Count without loading the whole
        /// bag.
        /// </summary>
        [Key(1, Column = "CERTIFICATE")]
        [Bag(0, Cascade = "all-delete-orphan", Lazy = CollectionLazy.Extra, OrderBy = "IDX", Inverse = true,
            Generic = true)]
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "CertificateItem.Title.Or")]
        [XmlIgnore]
        [OneToMany(2, ClassType = typeof (CertificateItem))]
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "CertificateItem.Title")]
        [CriterionElement(Condition.LIKEFORWARD, expressionName = "CertificateItem.Criteria", fieldName = "Origin")]
        public IList<CertificateItem> Items
        {
            get { return items; }
            set { items = value; }
        }

        /// <summary>
        /// Yields for example "AABB7123456789(42)"; a null referenceNo concatenates as empty and
        /// leaves just "(42)".
        /// </summary>
        public override string getDescription()
        {
            return referenceNo + "(" + id + ")";
        }

        [XmlAttribute("armNumber")]
        public int ArmNumber
        {
            // Serialization reads the number from the linked Arm, so Arm must be set before
            // writing XML or this getter throws NullReferenceException; a value assigned during
            // deserialization goes to armNumber, which the getter does not read.
            get { return arm.Idx; }
            set { armNumber = value; }
        }

        [XmlArray("uGoodsList")]
        [XmlArrayItem("commodity")]
        public CertificateItem[] CertItems
        {
            get
            {
                // ToArray copies the list on each read, so changing the returned array does not
                // change Items.
                return items.ToArray();
            }
            set
            {
                // A null value keeps the current list; otherwise Items is replaced by a new List,
                // and the items' Certificate references are not set here.
                if (value != null)
                    items = new List<CertificateItem>(value);
            }
        }

        [XmlIgnore]
        public MultiString MlRenderingSetup
        {
            get
            {
                // Each read rebuilds the MultiString from the current renderingSetup, so a value
                // given to the setter is replaced on the next read and the string field stays the
                // single source for every fSizeN property.
                mlRenderingSetup = new MultiString(renderingSetup, ",");
                return mlRenderingSetup;
            }
            set { mlRenderingSetup = value; }
        }

        /// <summary>
        /// The read goes through a fresh MultiString, and the write stores the string returned by
        /// SetStringValueByKey back into renderingSetup, which is what gets persisted; the fSize1
        /// field keeps a copy that the getter does not use. FSize2 to FSize13 follow the same
        /// pattern with their own keys.
        /// </summary>
        [XmlAttribute("fSize1")]
        public string FSize1
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize1"); }
            set
            {
                fSize1 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize1", value);
            }
        }

        [XmlAttribute("fSize2")]
        public string FSize2
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize2"); }
            set
            {
                fSize2 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize2", value);
            }
        }

        [XmlAttribute("fSize3")]
        public string FSize3
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize3"); }
            set
            {
                fSize3 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize3", value);
            }
        }

        [XmlAttribute("fSize4")]
        public string FSize4
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize4"); }
            set
            {
                fSize4 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize4", value);
            }
        }

        [XmlAttribute("fSize5")]
        public string FSize5
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize5"); }
            set
            {
                fSize5 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize5", value);
            }
        }

        [XmlAttribute("fSize6")]
        public string FSize6
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize6"); }
            set
            {
                fSize6 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize6", value);
            }
        }

        [XmlAttribute("fSize7")]
        public string FSize7
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize7"); }
            set
            {
                fSize7 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize7", value);
            }
        }

        [XmlAttribute("fSize8")]
        public string FSize8
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize8"); }
            set
            {
                fSize8 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize8", value);
            }
        }

        [XmlAttribute("fSize9")]
        public string FSize9
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize9"); }
            set
            {
                fSize9 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize9", value);
            }
        }

        [XmlAttribute("fSize10")]
        public string FSize10
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize10"); }
            set
            {
                fSize10 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize10", value);
            }
        }

        [XmlAttribute("fSize11")]
        public string FSize11
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize11"); }
            set
            {
                fSize11 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize11", value);
            }
        }

        [XmlAttribute("fSize12")]
        public string FSize12
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize12"); }
            set
            {
                fSize12 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize12", value);
            }
        }

        [XmlAttribute("fSize13")]
        public string FSize13
        {
            get { return MlRenderingSetup.GetStringValueByKey("fSize13"); }
            set
            {
                fSize13 = value;
                renderingSetup = MlRenderingSetup.SetStringValueByKey("fSize13", value);
            }
        }

        [XmlAttribute("created")]
        public string CreatedCert
        {
            // An unset Created (DateTime.MinValue) is written as an empty attribute rather than
            // "01.01.0001"; the setter only keeps the text in createdCert and does not change
            // Created.
            get { return created != DateTime.MinValue ? created.ToString("dd.MM.yyyy") : ""; }
            set { createdCert = value; }
        }

        [XmlAttribute("modified")]
        public string ModifiedCert
        {
            get
            {
                // Null and DateTime.MinValue both give an empty attribute; as with CreatedCert,
                // the setter leaves Modified unchanged.
                return modified.HasValue && modified != DateTime.MinValue ? modified.Value.ToString("dd.MM.yyyy") : "";
            }
            set { modifiedCert = value; }
        }

        [XmlAttribute("issued")]
        public string IssuedCert
        {
            // No MinValue check is made here, so an Issued date that was never assigned is written
            // as "01.01.0001"; DeclarationCert below behaves the same way.
            get { return issued.ToString("dd.MM.yyyy"); }
            set { issuedCert = value; }
        }

        [XmlAttribute("declaration")]
        public string DeclarationCert
        {
            get { return declaration.ToString("dd.MM.yyyy"); }
            set { declarationCert = value; }
        }

        [XmlIgnore]
        public CertificateStatus CertificateStatus
        {
            // Converted through GetStatusByValue on each read; there is no setter, so changes go
            // through Status.
            get { return status.GetStatusByValue(); }
        }

        [XmlIgnore]
        public Color CertificateColor
        {
            // The colour is derived from the status on every read, so it follows any change to
            // Status.
            get { return CertificateStatus.GetColor(); }
        }

        /*
         * Дата последней активности. Либо создание, либо последнее изменение.
         * Необходимо для запроса сертификатов, имеющих статус ANNULIRED, но были активны в определенный период.
         */
        [CriterionElement(Condition.BIGGER_EQUALTHAN, expressionName = "CreatedModifiedFrom")]
        [Property(0, Column = "CREATEDMODIFIED")]
        [CriterionElement(Condition.SMALLER_EQUALTHAN, expressionName = "CreatedModifiedTo")]
        [XmlIgnore]
        public virtual DateTime CreatedModified
        {
            get { return createdModified; }
            set { createdModified = value; }
        }

        [XmlIgnore]
        [CriterionElement(Condition.EQUALS)]
        [Property(0, Column = "SYNC")]
        public virtual uint Sync { get; set; }

        /// <summary>
        /// The column is declared NOT NULL with database default 0, matching the uint default of a
        /// new object; Clone also resets it to 0.
        /// </summary>
        [Column(1, Name = "ACTPRESENT", Default = "0", NotNull = true)]
        [XmlAttribute("actPresent")]
        [CriterionElement(Condition.EQUALS)]
        [Property(0, Column = "ACTPRESENT")]
        public virtual uint ActPresent { get; set; }

        [XmlAttribute("actNumber")]
        [CriterionElement(Condition.EQUALS)]
        [Property(0, Column = "ACTNUMBER", Length = 50)]
        public virtual string ActNumber { get; set; }

        [Property(0, Column = "ACTDATE")]
        [XmlIgnore]
        [CriterionElement(Condition.EQUALS)]
        public virtual DateTime? ActDate { get; set; }

        /*
         * Дата акта экспертизы
         */
        [XmlAttribute("actDate")]
        public string ActDateCert
        {
            // Null and DateTime.MinValue both give an empty attribute; otherwise the date is
            // written as dd.MM.yyyy, and the setter leaves ActDate unchanged.
            get { return ActDate != null && ActDate != DateTime.MinValue ? ActDate.Value.ToString("dd.MM.yyyy") : ""; }
            set { actDateCert = value; }
        }

        /// <summary>
        /// Starts from base.Clone() and then clears what identifies or links the stored record: Id
        /// becomes 0, and the modification data, duplicate and replacement links, Sync and act
        /// fields are reset. Fields not listed here keep whatever base.Clone() gave them.
        /// </summary>
        public Certificate Clone()
        {
            var clone = (Certificate) base.Clone();
            clone.Id = 0;
            clone.Modified = null;
            clone.ModificationComment = null;
            clone.modifierExpert = null;
            // A fresh list is assigned before copying so the clone does not share the original's
            // item list; each item is then cloned and re-pointed at the clone, which the inverse
            // mapping needs when the clone is saved.
            clone.Items = new List<CertificateItem>();
            clone.DuplicateFor = null;
            clone.HasDuplicate = null;
            clone.ReplacedBy = null;
            clone.ReplacementFor = null;
            clone.Sync = 0;
            clone.ActDate = null;
            clone.ActNumber = null;
            clone.ActPresent = 0;
            foreach (var certificateItem in Items)
            {
                var item = certificateItem.Clone();
                item.Certificate = clone;
                clone.Items.Add(item);
            }
            return clone;
        }

        /// <summary>
        /// Appends a blank item linked back to this certificate; unlike the insert and remove
        /// helpers, Idx is not assigned here.
        /// </summary>
        public CertificateItem AddCertificateItem()
        {
            var certItem = new CertificateItem();
            certItem.Certificate = this;
            Items.Add(certItem);
            return certItem;
        }

        public void RemoveCertificateItem(int index)
        {
            Items.RemoveAt(index);
            // After removal every remaining item is renumbered from 1 to Count, so the IDX order
            // has no gaps; removing index 1 from items with Idx 1, 2, 3 leaves two items
            // renumbered 1 and 2. An index outside 0 to Count-1 makes RemoveAt throw before any
            // renumbering.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Idx = i + 1;
            }
        }

        public CertificateItem InsertCertificateItem(int index)
        {
            var certItem = new CertificateItem();
            certItem.Certificate = this;
            Items.Insert(index, certItem);
            // Renumbering starts at the inserted position because earlier items keep their Idx;
            // inserting at index 1 into Idx 1, 2, 3 gives 1, then the new item 2, then 3 and 4. An
            // index equal to Count appends.
            for (int i = index; i < Items.Count; i++)
            {
                Items[i].Idx = i + 1;
            }
            return certItem;
        }

        #region IDataErrorInfo Members

        [XmlIgnore]
        public string this[string columnName]
        {
            // Each call resets _lastError, checks only the named property and returns its message,
            // or "" when the property passes or has no rule.
            get
            {
                _lastError = "";
                switch (columnName)
                {
                    case "ReferenceNo":
                        // Only the part of ReferenceNo from index 8 onward is checked, and it must
                        // be exactly six digits after trimming. A reference number shorter than 8
                        // characters fails before GetRefNoNr would run past its end.
                        if (ReferenceNo == null || ReferenceNo.Length < 8 || string.IsNullOrEmpty(GetRefNoNr().Trim()) || GetRefNoNr().Trim().Length != 6 ||
                            Regex.Matches(GetRefNoNr().Trim(), "^\\d{6}$", RegexOptions.Singleline).Count != 1)
                            _lastError = "Поле номер акта должно содержать 6 знаков.";
                        break;
                    case "Sender":
                        // Sender is required: null, empty or whitespace fails, and the 1500 limit
                        // is measured on the untrimmed text, the same as the SENDER column length.
                        if (Sender == null || string.IsNullOrEmpty(Sender.Trim()) || Sender.Length > 1500)
                            _lastError =
                                "Отправитель обязательное поле, не должно превышать 1500 знаков.";
                        break;
                    case "Recipient":
                        // Recipient reports an error only when it is non-blank and longer than
                        // 1500 characters; a null or blank recipient passes.
                        if (Recipient != null && !string.IsNullOrEmpty(Recipient.Trim()) && Recipient.Length > 1500)
                            _lastError = "Получатель обязательное поле, не должно превышать 1500 знаков.";
                        break;
                    case "DeclaratorFio":
                        // Same rule as Sender, with the 100-character length of DECLARATORFIO; the
                        // Expert case below applies it to EXPERT.
                        if (DeclaratorFio == null || string.IsNullOrEmpty(DeclaratorFio.Trim()) ||
                            DeclaratorFio.Length > 100)
                            _lastError =
                                "Ф.И.О. заявителя обязательное поле, не должно превышать 100 знаков.";
                        break;
                    case "Expert":
                        if (Expert == null || string.IsNullOrEmpty(Expert.Trim()) ||
                            Expert.Length > 100)
                            _lastError =
                                "Ф.И.О. эксперта обязательное поле, не должно превышать 100 знаков.";
                        break;
                    case "MadeIn":
                        // MadeIn is checked without trimming, so a value made only of spaces
                        // passes while null or "" fails.
                        if (string.IsNullOrEmpty(MadeIn) || MadeIn.Length > 100)
                            _lastError =
                                "Страна происхождения товара обязательное поле, не должно превышать 100 знаков.";
                        break;
                    case "SupportInfo":
                        // SupportInfo is optional; only a length over 1200 fails.
                        if (!string.IsNullOrEmpty(SupportInfo) && SupportInfo.Length > 1200)
                            _lastError =
                                "Поле для служебных отметок, не должно превышать 1200 знаков.";
                        break;
                    case "ActNumber":
                        // The IsNullOrEmpty test runs first so Trim is never called on null; a
                        // number made only of spaces fails as well.
                        if (string.IsNullOrEmpty(ActNumber) || string.IsNullOrEmpty(ActNumber.Trim()) ||
                            ActNumber.Length > 50)
                            _lastError =
                                "Номер акта экспертизы обязательное поле, не должно превышать 50 знаков.";
                        break;
                    case "ActDate":
                        // Only presence is checked, so DateTime.MinValue passes here even though
                        // ActDateCert writes it as empty.
                        if (!ActDate.HasValue)
                            _lastError = "Дата акта экспертизы обязательное поле.";
                        break;
                    default:
                        _lastError = "";
                        break;
                }
                // Returning Error rather than the field keeps both IDataErrorInfo members
                // reporting the same text.
                return Error;
            }
        }

        [XmlIgnore]
        public string Error
        {
            // Holds only the message from the most recent indexer call, not a summary of all
            // columns, so it reads "" until some column has been checked with an error.
            get { return _lastError; }
        }

        #endregion

        #region Private Fields

        private CertificateType certificateType;
        private int id;
        private Arm arm;
        private int status;
        private DateTime created;
        private int blankNo;
        private string referenceNo;
        private string expert;
        private DateTime? modified;
        private string modifierExpert;
        private string modificationComment;
        private string hasDuplicate;
        private string duplicateFor;
        private string replacedBy;
        private string replacementFor;
        private DateTime issued;
        private DateTime declaration;
        private string issueExpert;
        private string comment;
        private string sender;
        private string exporter;
        private string recipient;
        private string importer;
        private string transport;
        private string supportInfo;
        private string madeIn;
        private string tppInfo;
        private string forCountry;
        private string declaratorFio;
        private string renderingSetup;
        private IList<CertificateItem> items;
        private int armNumber;
        [XmlIgnore]
        public ExcelImportResult ExcelImportResult;
        private MultiString mlRenderingSetup;
        private string fSize1;
        private string fSize2;
        private string fSize3;
        private string fSize4;
        private string fSize5;
        private string fSize6;
        private string fSize7;
        private string fSize8;
        private string fSize9;
        private string fSize10;
        private string fSize11;
        private string fSize12;
        private string fSize13;
        private string createdCert;
        private string modifiedCert;
        private string issuedCert;
        private string declarationCert;
        /// <summary>
        /// Shared by the Created, Modified and CreatedModified setters; whichever of them last
        /// assigned it decides what is stored.
        /// </summary>
        private DateTime createdModified;
        private uint sync;
        private string actDateCert;
        /// <summary>
        /// Starts as "" so Error reads empty before any column has been checked.
        /// </summary>
        private string _lastError = "";

        #endregion

        /// <summary>
        /// Excluded from XML and carrying no NHibernate Property attribute, so it is not mapped to
        /// a column; a new Certificate starts as ST1UZ.
        /// </summary>
        [XmlIgnore]
        public CertificateType CertificateType
        {
            get { return certificateType; }
            set { certificateType = value; }
        }
    }
}
