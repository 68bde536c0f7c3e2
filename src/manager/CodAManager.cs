using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JalvaTor.ST1UZ.models;
using JalvaTor.ST1UZ.util.xml;

namespace JalvaTor.ST1UZ.manager
{
    public interface ICodAManager
    {
        Acod GetAcodByCode(string code);
        string GetCodeByTitle(string title, string caseField);
    }

    /// <summary>
    /// The country list, data/acod.xml, read once against datapacket.xsd.
    /// </summary>
    public class CodAManager : ICodAManager
    {
        private static IList<Acod> acods;

        private static IList<Acod> GetAcods()
        {
            if (acods == null)
                acods = XmlParser.ParseAcod(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "acod.xml")), "datapacket.xsd");
            return acods;
        }

        /// <summary>The country of that code, or null.</summary>
        public Acod GetAcodByCode(string code)
        {
            foreach (Acod acod in GetAcods())
            {
                if (acod.Code == code)
                    return acod;
            }
            return null;
        }

        /// <summary>
        /// The code of the first country whose name in the given case (Titlei, Titlep or Titlev)
        /// is the title, or null.
        /// </summary>
        public string GetCodeByTitle(string title, string caseField)
        {
            PropertyInfo property = typeof(Acod).GetProperty(caseField) ?? throw new ArgumentException(caseField);
            foreach (Acod acod in GetAcods())
            {
                if ((string) property.GetValue(acod) == title)
                    return acod.Code;
            }
            return null;
        }
    }
}
