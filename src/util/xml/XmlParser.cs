/*
 * Parses XML inputs into application models. Code-table rows (Fcod, Ecod, Acod) are read attribute
 * by attribute from ROWDATA/ROW elements. Certificate documents are checked against a decrypted
 * XSD, and XmlSerializer then turns their row, certificate and error elements into objects. The
 * code-table methods return null when the document or its root is missing, while the certificate
 * methods throw AppParseException with a key naming the failing step. Each certificate path loads
 * the document, fetches the schema by file name from XsdSchemaManager, confirms the decrypted
 * schema loads as XML, validates, then deserializes. Init must run before GetInstance, which casts
 * the shared Instance to this class.
 */
using System;
using System.Collections.Generic;
using JalvaTor.Framework.exception;
using System.Xml;
using JalvaTor.Framework.util.xml;
using JalvaTor.Framework.util.xml.PojoClasses;
using JalvaTor.ST1UZ.models;
using System.IO;
using JalvaTor.Framework.model;
using System.Xml.Serialization;
using JalvaTor.Framework.manager;
using PojoClasses;
using JalvaTor.ST1UZ.dao.impl;
using JalvaTor.Framework.dao.factory;
using FrameworkXmlParser = JalvaTor.Framework.util.xml.XmlParser;

namespace JalvaTor.ST1UZ.util.xml {
    public class XmlParser : AbstractXmlParser {
        /**
		 * Initialize
		 */
        public static void Init() {
            // Stores a new parser in the inherited Instance slot, where GetInstance later reads
            // it.
            Instance = new XmlParser();
        }

        /**
         * Returns current instance.
         * @return current instance.
         */
        protected static XmlParser GetInstance() {
            // The cast throws InvalidCastException if Instance holds a parser of another type.
            return (XmlParser)Instance;
        }
    
        public override IXmlParser GetXmlParser()
        {
            // Hands out the shared XmlParserImpl instance rather than this class.
            return XmlParserImpl.GetInstance();
        }

        public static IList<Fcod> ParseFcod(string content, string schema) {
            // A null document from PreParse makes GetFcod return null instead of an empty list.
            XmlDocument doc = FrameworkXmlParser.Instance.PreParse(content, schema);
            return GetFcod(doc);
        }


        private static IList<Fcod> GetFcod(XmlDocument doc) {
            if (doc == null)
                return null;
            XmlElement xmlElement = doc.DocumentElement;
            if (xmlElement == null)
                return null;
            // Only ROW elements directly under a ROWDATA element at any depth below the root are
            // read, so a document without them yields an empty list.
            XmlNodeList xmlNodeList = xmlElement.SelectNodes("descendant::ROWDATA/ROW");
            if (xmlNodeList == null)
                return null;

            IList<Fcod> list = new List<Fcod>();
            Fcod item;
            foreach (XmlElement els in xmlNodeList) {
                item = new Fcod();
                try {
                    // The type falls back to 2 when part cannot be read. For example, part="1"
                    // gives 1, while part="-1" or part="x" fails uint.Parse and gives 2. A missing
                    // attribute throws NullReferenceException, which is also caught here.
                    item.Type = uint.Parse(els.Attributes.GetNamedItem("part").InnerText);
                } catch (Exception) {
                    item.Type = 2;
                }
                // Code and description have no fallback, so a row missing either attribute ends
                // the whole parse with NullReferenceException.
                item.Code = els.Attributes.GetNamedItem("code").InnerText;
                item.Description = els.Attributes.GetNamedItem("en").InnerText;
                list.Add(item);
            }
            return list;
        }

        public static IList<Ecod> ParseEcod(string content, string schema) {
            XmlDocument doc = FrameworkXmlParser.Instance.PreParse(content, schema);
            return GetEcod(doc);
        }

        private static IList<Ecod> GetEcod(XmlDocument doc) {
            if (doc == null)
                return null;
            XmlElement xmlElement = doc.DocumentElement;
            if (xmlElement == null)
                return null;
            XmlNodeList xmlNodeList = xmlElement.SelectNodes("descendant::ROWDATA/ROW");
            if (xmlNodeList == null)
                return null;

            IList<Ecod> list = new List<Ecod>();
            Ecod item;
            foreach (XmlElement els in xmlNodeList) {
                item = new Ecod();
                try {
                    // A non-numeric, out-of-range or missing code becomes 0. For example,
                    // code="15" gives 15 and code="A1" gives 0, so several failed rows can share
                    // code 0.
                    item.Code = int.Parse(els.Attributes.GetNamedItem("code").InnerText);
                } catch (Exception) {
                    item.Code = 0;
                }
                // The title comes from the ru attribute and, unlike code, has no fallback.
                item.Title = els.Attributes.GetNamedItem("ru").InnerText;
                list.Add(item);
            }
            return list;
        }

        public static IList<Acod> ParseAcod(string content, string schema) {
            XmlDocument doc = FrameworkXmlParser.Instance.PreParse(content, schema);
            return GetAcod(doc);
        }

        private static IList<Acod> GetAcod(XmlDocument doc) {
            if (doc == null)
                return null;
            XmlElement xmlElement = doc.DocumentElement;
            if (xmlElement == null)
                return null;
            XmlNodeList xmlNodeList = xmlElement.SelectNodes("descendant::ROWDATA/ROW");
            if (xmlNodeList == null)
                return null;

            IList<Acod> list = new List<Acod>();
            Acod item;
            foreach (XmlElement els in xmlNodeList) {
                item = new Acod();
                // None of the four attributes is guarded, so one absent attribute aborts the whole
                // list.
                item.Code = els.Attributes.GetNamedItem("alpha").InnerText;
                item.Titlei = els.Attributes.GetNamedItem("IP").InnerText;
                item.Titlep = els.Attributes.GetNamedItem("PP").InnerText;
                item.Titlev = els.Attributes.GetNamedItem("VP").InnerText;
                list.Add(item);
            }
            return list;
        }

        public static Certificate ParseSimProject(string content, string schema) {
            // The raw content is loaded directly without PreParse, so schema validation happens
            // here against the schema store.
            XmlDocument doc = FrameworkXmlParser.Instance.LoadXml(content);
            if (doc == null)
                throw new AppParseException("error_readingXml_" + schema);
            IXsdSchemaManager manager = new XsdSchemaManager();
            XsdSchema xsdSchema = manager.GetXsdSchemaByFileName(schema);
            if (xsdSchema == null)
                throw new AppParseException("error_loading_xsd_" + schema);
            String decryptedXsd = xsdSchema.DecryptedContent;
            // The XSD is loaded only to prove its decrypted text is well-formed XML; the validator
            // itself receives the string.
            XmlDocument xsdDoc = FrameworkXmlParser.Instance.LoadXml(decryptedXsd);
            if (xsdDoc == null)
                throw new AppParseException("error_readingXml_" + schema);
            XmlSchemaValidator validator = new XmlSchemaValidator();
            bool valid = validator.ValidXmlDoc(doc, "", decryptedXsd);
            // This failure is thrown without the validator's error detail, unlike in
            // ParseCertificatePackage.
            if (!valid)
                throw new AppParseException("error_schema_validate_" + schema);
            XmlElement xe = doc.DocumentElement;
            if (xe == null)
                throw new AppParseException("error_parsing_simproject_cantfindroot");
            // Only the first row element at any depth is used, and a document with no row returns
            // null rather than throwing.
            XmlNode xn = xe.SelectSingleNode("descendant::row");
            if (xn == null)
                return null;
            Certificate certificate;
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(Certificate));
                XmlElement xelement = (XmlElement)xn;
                // Deserializing from the row's own outer markup makes the row element the
                // serializer's root.
                XmlReader reader = XmlReader.Create(new StringReader(xelement.OuterXml));
                certificate = (Certificate)serializer.Deserialize(reader);
                // Dates are re-read from attributes with DateTime.Parse under the current culture.
                // An absent created or modified becomes DateTime.MinValue, and an absent issued or
                // declaration becomes the current time.
                certificate.Created = xelement.Attributes.GetNamedItem("created") == null ? DateTime.MinValue : DateTime.Parse(xelement.Attributes.GetNamedItem("created").InnerText);
                certificate.Modified = xelement.Attributes.GetNamedItem("modified") == null ? DateTime.MinValue : DateTime.Parse(xelement.Attributes.GetNamedItem("modified").InnerText);
                certificate.Issued = xelement.Attributes.GetNamedItem("issued") == null ? DateTime.Now : DateTime.Parse(xelement.Attributes.GetNamedItem("issued").InnerText);
                certificate.Declaration = xelement.Attributes.GetNamedItem("declaration") == null ? DateTime.Now : DateTime.Parse(xelement.Attributes.GetNamedItem("declaration").InnerText);
            } catch (Exception ex) {
                // Any serializer or date-parse error is wrapped, so callers see only
                // AppParseException.
                throw new AppParseException("error_parsing_simproject", ex);
            }
            return certificate;
        }

        public static CertificatePackage ParseCertificatePackage(string filePath, Arm arm, string schema) {
            // The package is created first, so an absent row list still returns it with its
            // default contents.
            CertificatePackage pkg = new CertificatePackage();
            
            // The file is a zip decrypted with the key held by the arm's IcodInfo, so arm, ArmIcod
            // and IcodInfo must all be non-null.
            XmlDocument doc = FrameworkXmlParser.Instance.LoadXmlFromDecrypteZipFile(filePath, arm.ArmIcod.IcodInfo.armKey);
            if (doc == null)
                throw new AppParseException("error_readingXml_" + schema);
            IXsdSchemaManager manager = new XsdSchemaManager();
            XsdSchema xsdSchema = manager.GetXsdSchemaByFileName(schema);
            if (xsdSchema == null)
                throw new AppParseException("error_loading_xsd_" + schema);
            String decryptedXsd = xsdSchema.DecryptedContent;
            XmlDocument xsdDoc = FrameworkXmlParser.Instance.LoadXml(decryptedXsd);
            if (xsdDoc == null)
                throw new AppParseException("error_readingXml_" + schema);
            XmlSchemaValidator validator = new XmlSchemaValidator();
            bool valid = validator.ValidXmlDoc(doc, "", decryptedXsd);
            if (!valid)
                throw new AppParseException("error_schema_validate_" + schema, validator.ValidationError);
            XmlElement xe = doc.DocumentElement;
            if (xe == null)
                throw new AppParseException("error_parsing_certificatePackage_cantfindroot");
            XmlNode data = xe.SelectSingleNode("descendant::arm");
            if (data != null) {
                try {
                    // An absent lastKnownChange makes GetNamedItem return null, and InnerText then
                    // throws NullReferenceException, which maps to 0. An empty value leaves the
                    // package default unchanged. A non-numeric value such as "abc" throws
                    // AppParseException.
                    String lastKnownChange = data.Attributes.GetNamedItem("lastKnownChange").InnerText;
                    if (!String.IsNullOrEmpty(lastKnownChange)) {
                        pkg.lastKnownChange = Int32.Parse(lastKnownChange);
                    }
                } catch (NullReferenceException) {
                    pkg.lastKnownChange = 0;
                } catch (Exception e) {
                    throw new AppParseException("error_parsing_certificatePackage_cantfindattribute_lastknownchange", e);
                }
            }
            // Every row element at any depth becomes one certificate, in document order.
            XmlNodeList xn = xe.SelectNodes("descendant::row");
            if (xn == null)
                return pkg;
            // One serializer is built outside the loop and reused for every row.
            XmlSerializer serializer = new XmlSerializer(typeof(Certificate));
            foreach (XmlElement xelement in xn) {
                try {
                    XmlReader reader = XmlReader.Create(new StringReader(xelement.OuterXml));
                    Certificate certificate = (Certificate)serializer.Deserialize(reader);
                    certificate.Created = xelement.Attributes.GetNamedItem("created") == null ? DateTime.MinValue : DateTime.Parse(xelement.Attributes.GetNamedItem("created").InnerText);
                    certificate.Modified = xelement.Attributes.GetNamedItem("modified") == null ? DateTime.MinValue : DateTime.Parse(xelement.Attributes.GetNamedItem("modified").InnerText);
                    // Unlike ParseSimProject, an absent issued or declaration becomes
                    // DateTime.MinValue here, and an absent actDate stays null.
                    certificate.Issued = xelement.Attributes.GetNamedItem("issued") == null ? DateTime.MinValue : DateTime.Parse(xelement.Attributes.GetNamedItem("issued").InnerText);
                    certificate.Declaration = xelement.Attributes.GetNamedItem("declaration") == null ? DateTime.MinValue : DateTime.Parse(xelement.Attributes.GetNamedItem("declaration").InnerText);
                    certificate.ActDate = xelement.Attributes.GetNamedItem("actDate") == null ? null : (DateTime?)DateTime.Parse(xelement.Attributes.GetNamedItem("actDate").InnerText);
                    // Each certificate keeps a reference to the arm whose key decrypted the
                    // package.
                    certificate.Arm = arm;
                    pkg.certificates.Add(certificate);
                } catch (Exception e) {
                    // A single bad row aborts the whole package, and certificates already added
                    // are not returned.
                    throw new AppParseException("error_parsing_certificatePackage", e);
                }
            }
            return pkg;
        }
        
        public static ValidateCertificate ParseValidateCertificate(string content, string schema) {
            XmlDocument doc = FrameworkXmlParser.Instance.LoadXml(content);
            if (doc == null)
                throw new AppParseException("error_readingXml_" + schema);
            IXsdSchemaManager manager = new XsdSchemaManager();
            XsdSchema xsdSchema = manager.GetXsdSchemaByFileName(schema);
            if (xsdSchema == null)
                throw new AppParseException("error_loading_xsd_" + schema);
            String decryptedXsd = xsdSchema.DecryptedContent;
            XmlDocument xsdDoc = FrameworkXmlParser.Instance.LoadXml(decryptedXsd);
            if (xsdDoc == null)
                throw new AppParseException("error_readingXml_" + schema);
            XmlSchemaValidator validator = new XmlSchemaValidator();
            bool valid = validator.ValidXmlDoc(doc, "", decryptedXsd);
            if (!valid)
                throw new AppParseException("error_schema_validate_" + schema);
            XmlElement xe = doc.DocumentElement;
            if (xe == null)
                throw new AppParseException("error_parsing_validate_cantfindroot");
            
            XmlSerializer serializer = new XmlSerializer(typeof(ValidateCertificate));
            // The serializer reads the root's inner markup, so the object comes from the root's
            // child element, not the root itself.
            XmlReader reader = XmlReader.Create(new StringReader(xe.InnerXml));
            ValidateCertificate c = (ValidateCertificate)serializer.Deserialize(reader);

            // Error details come only from error elements under the first certificate element;
            // without one, errorMaps stays as deserialized.
            XmlNode xn = xe.SelectSingleNode("descendant::certificate");
            if (xn != null) {
                XmlNodeList list = xn.SelectNodes("descendant::error");
                if (list != null && list.Count > 0) {
                    foreach (XmlElement xelement in list) {
                        if (xelement != null) {
                            // A new serializer is built for each error element.
                            XmlSerializer errorSerializer = new XmlSerializer(typeof(ErrorMap));
                            XmlReader errorReader = XmlReader.Create(new StringReader(xelement.OuterXml));
                            ErrorMap errorMap = (ErrorMap) errorSerializer.Deserialize(errorReader);
                            if (errorMap != null) {
                                // The element's full text replaces whatever errorMsg the
                                // serializer set.
                                errorMap.errorMsg = xelement.InnerText;
                                c.errorMaps.Add(errorMap);
                            }
                        }
                    }
                }
            }

            return c;
        }
    }
}
