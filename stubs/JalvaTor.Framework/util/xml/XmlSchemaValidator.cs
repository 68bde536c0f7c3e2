// Stand-in for the maker's framework: validates a document against XSD text.
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace JalvaTor.Framework.util.xml
{
    public class XmlSchemaValidator
    {
        /// <summary>The first schema error of the last validation.</summary>
        public Exception ValidationError { get; private set; }

        /// <summary>True when the document is valid; "" as namespace means none.</summary>
        public bool ValidXmlDoc(XmlDocument doc, string targetNamespace, string xsdText)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            using (XmlReader reader = XmlReader.Create(new StringReader(xsdText)))
                schemas.Add(string.IsNullOrEmpty(targetNamespace) ? null : targetNamespace, reader);
            doc.Schemas = schemas;
            ValidationError = null;
            doc.Validate((sender, e) =>
            {
                if (e.Severity == XmlSeverityType.Error && ValidationError == null)
                    ValidationError = e.Exception;
            });
            return ValidationError == null;
        }
    }
}
