// Stand-in for the maker's framework: XML loading, schema checks and the password-protected
// certificate package, behind the program's parser instance.
using System;
using System.IO;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.util.xml
{
    /// <summary>The program's parser type; nothing calls a member of it.</summary>
    public interface IXmlParser
    {
    }

    public abstract class AbstractXmlParser
    {
        /// <summary>Set by the program's parser when it is initialised.</summary>
        public static AbstractXmlParser Instance;

        public abstract IXmlParser GetXmlParser();

        /// <summary>The document, or null when the content is empty or not well-formed.</summary>
        public XmlDocument LoadXml(string content)
        {
            if (string.IsNullOrEmpty(content))
                return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(content);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>Loads the content and validates it against the stored schema of that name.</summary>
        public XmlDocument PreParse(string content, string schema)
        {
            XmlDocument doc = LoadXml(content);
            if (doc == null)
                return null;
            XsdSchema xsdSchema = new XsdSchemaManager().GetXsdSchemaByFileName(schema);
            if (xsdSchema == null)
                throw new AppParseException("error_loading_xsd_" + schema);
            XmlSchemaValidator validator = new XmlSchemaValidator();
            if (!validator.ValidXmlDoc(doc, "", xsdSchema.DecryptedContent))
                throw new AppParseException("error_schema_validate_" + schema, validator.ValidationError);
            return doc;
        }

        /// <summary>The first file of the zip, opened with the key; null on any failure.</summary>
        public XmlDocument LoadXmlFromDecrypteZipFile(string path, string key)
        {
            try
            {
                using (ZipFile zip = new ZipFile(path))
                {
                    zip.Password = key;
                    foreach (ZipEntry entry in zip)
                    {
                        if (!entry.IsFile)
                            continue;
                        using (StreamReader reader = new StreamReader(zip.GetInputStream(entry), Encoding.UTF8))
                            return LoadXml(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }

    /// <summary>The name the program's files reach the parser instance through.</summary>
    public abstract class XmlParser : AbstractXmlParser
    {
    }
}
