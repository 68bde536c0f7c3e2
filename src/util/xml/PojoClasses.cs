using System.Collections.Generic;
using System.Xml.Serialization;
using JalvaTor.ST1UZ.models;

namespace PojoClasses
{
    /// <summary>The certificates read from a certificate package.</summary>
    public class CertificatePackage
    {
        public int lastKnownChange;
        public List<Certificate> certificates = new List<Certificate>();
    }

    /// <summary>A validation reply: the errors found in one certificate.</summary>
    [XmlRoot("certificate")]
    public class ValidateCertificate
    {
        [XmlIgnore]
        public List<ErrorMap> errorMaps = new List<ErrorMap>();
    }

    [XmlRoot("error")]
    public class ErrorMap
    {
        [XmlIgnore]
        public string errorMsg;
    }
}
