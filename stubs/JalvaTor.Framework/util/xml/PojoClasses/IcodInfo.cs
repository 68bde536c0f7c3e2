// Stand-in for the maker's framework: the ARM's key data; armKey is the certificate package password.
namespace JalvaTor.Framework.util.xml.PojoClasses
{
    public class IcodInfo
    {
        public string armKey;
    }
}
