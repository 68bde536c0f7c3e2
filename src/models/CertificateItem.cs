using System.Xml.Serialization;
using NHibernate.Mapping.Attributes;
using JalvaTor.Framework.model;

namespace JalvaTor.ST1UZ.models
{
    /// <summary>
    /// One line of the certificate's goods list: the title of the goods and their origin.
    /// </summary>
    [Class(Table = "CERTIFICATEITEM", NameType = typeof(CertificateItem), Lazy = false)]
    public class CertificateItem : AbstractModel
    {
        [XmlIgnore]
        [Id(0, Name = "Id", Column = "ID", TypeType = typeof(int))]
        [Generator(1, Class = "increment")]
        public virtual int Id { get; set; }

        [XmlIgnore]
        [ManyToOne(0, Column = "CERTIFICATE", ClassType = typeof(Certificate))]
        public virtual Certificate Certificate { get; set; }

        [XmlAttribute("idx")]
        [Property(0, Column = "IDX")]
        public virtual int Idx { get; set; }

        [XmlAttribute("title")]
        [Property(0, Column = "TITLE")]
        public virtual string Title { get; set; }

        [XmlAttribute("origin")]
        [Property(0, Column = "ORIGIN")]
        public virtual string Origin { get; set; }

        /// <summary>A copy with Id 0, so it is saved as a new row.</summary>
        public new CertificateItem Clone()
        {
            CertificateItem clone = (CertificateItem) base.Clone();
            clone.Id = 0;
            return clone;
        }

        public override string getDescription()
        {
            return Title;
        }
    }
}
