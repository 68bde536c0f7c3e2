/*
 * Gives out one shared XmlParserImpl, built by the static initializer and returned by every
 * GetInstance call.
 */
using JalvaTor.Framework.util.xml;

namespace JalvaTor.ST1UZ.dao.impl
{
    /// <summary>The program's XML parser, one instance.</summary>
    public class XmlParserImpl : IXmlParser
    {
        private static readonly XmlParserImpl instance = new XmlParserImpl();

        public static XmlParserImpl GetInstance()
        {
            return instance;
        }
    }
}
