// Stand-in for the maker's framework: the logged-in user and a stored XSD schema.
namespace JalvaTor.Framework.model
{
    public class UserProfile
    {
        public string Login { get; set; }
    }

    public class XsdSchema
    {
        public string FileName { get; set; }
        public string DecryptedContent { get; set; }
    }
}
