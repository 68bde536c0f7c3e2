using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.ST1UZ.models
{
    public enum CertificateStatus
    {
        [EnumColor("Gray")] DRAFT = 0,
        [EnumColor("Black")] CREATED = 1,
        [EnumColor("Green")] ISSUED = 2,
        [EnumColor("Red")] CANCELED = 3,
        [EnumColor("DarkOrange")] CORRUPTED = 4,
        [EnumColor("Blue")] EXIST = 5
    }

    public enum CertificateType
    {
        ST1UZ
    }

    public static class CertificateStatusExtensions
    {
        /// <summary>The status of a stored value; a value with no member (such as 12) stays as it is.</summary>
        public static CertificateStatus GetStatusByValue(this int value)
        {
            return (CertificateStatus) value;
        }
    }
}
