// Stand-in for the maker's framework: the stored XSD schemas. The stand-in keeps them as plain
// files in schemas/ beside the program, so the decrypted content is the file's text.
using System;
using System.IO;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public interface IXsdSchemaManager
    {
        XsdSchema GetXsdSchemaByFileName(string fileName);
    }

    public class XsdSchemaManager : IXsdSchemaManager
    {
        /// <summary>The schema of that name, null when there is none.</summary>
        public XsdSchema GetXsdSchemaByFileName(string fileName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "schemas", fileName);
            if (!File.Exists(path))
                return null;
            return new XsdSchema { FileName = fileName, DecryptedContent = File.ReadAllText(path) };
        }
    }
}
