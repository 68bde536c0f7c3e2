// Stand-in for HbmSerializer of the NHibernate.Mapping.Attributes package: writes the hbm mapping
// (urn:nhibernate-mapping-2.2) of every [Class] type of an assembly.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace NHibernate.Mapping.Attributes
{
    public class HbmSerializer
    {
        private const string Ns = "urn:nhibernate-mapping-2.2";

        public static readonly HbmSerializer Default = new HbmSerializer();

        public MemoryStream Serialize(Assembly assembly)
        {
            MemoryStream stream = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartElement("hibernate-mapping", Ns);
                // Only types marked with [Class] are written, and only their id, property,
                // many-to-one and bag members; the package also maps subclasses, components and
                // many other elements.
                foreach (Type type in assembly.GetTypes())
                {
                    ClassAttribute cls = type.GetCustomAttribute<ClassAttribute>();
                    if (cls != null)
                        WriteClass(w, type, cls);
                }
                w.WriteEndElement();
            }
            stream.Position = 0;
            return stream;
        }

        private static void WriteClass(XmlWriter w, Type type, ClassAttribute cls)
        {
            w.WriteStartElement("class", Ns);
            w.WriteAttributeString("name", (cls.NameType ?? type).AssemblyQualifiedName);
            w.WriteAttributeString("table", cls.Table);
            w.WriteAttributeString("lazy", XmlConvert.ToString(cls.Lazy));
            PropertyInfo[] properties = type.GetProperties();
            // The id comes first in an hbm class.
            foreach (PropertyInfo property in properties)
            {
                IdAttribute id = property.GetCustomAttribute<IdAttribute>();
                if (id == null)
                    continue;
                w.WriteStartElement("id", Ns);
                w.WriteAttributeString("name", id.Name ?? property.Name);
                w.WriteAttributeString("column", id.Column);
                if (id.TypeType != null)
                    w.WriteAttributeString("type", id.TypeType.AssemblyQualifiedName);
                GeneratorAttribute generator = property.GetCustomAttribute<GeneratorAttribute>();
                if (generator != null)
                {
                    w.WriteStartElement("generator", Ns);
                    w.WriteAttributeString("class", generator.Class);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            foreach (PropertyInfo property in properties)
                WriteMember(w, property);
            w.WriteEndElement();
        }

        private static void WriteMember(XmlWriter w, PropertyInfo property)
        {
            PropertyAttribute prop = property.GetCustomAttribute<PropertyAttribute>();
            if (prop != null)
            {
                ColumnAttribute column = property.GetCustomAttribute<ColumnAttribute>();
                w.WriteStartElement("property", Ns);
                w.WriteAttributeString("name", property.Name);
                if (column == null)
                    w.WriteAttributeString("column", prop.Column);
                if (prop.Length > 0)
                    w.WriteAttributeString("length", XmlConvert.ToString(prop.Length));
                if (column != null)
                {
                    w.WriteStartElement("column", Ns);
                    w.WriteAttributeString("name", column.Name ?? prop.Column);
                    if (column.Default != null)
                        w.WriteAttributeString("default", column.Default);
                    w.WriteAttributeString("not-null", XmlConvert.ToString(column.NotNull));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            ManyToOneAttribute manyToOne = property.GetCustomAttribute<ManyToOneAttribute>();
            if (manyToOne != null)
            {
                w.WriteStartElement("many-to-one", Ns);
                w.WriteAttributeString("name", property.Name);
                w.WriteAttributeString("column", manyToOne.Column);
                w.WriteAttributeString("not-null", XmlConvert.ToString(manyToOne.NotNull));
                w.WriteAttributeString("class", (manyToOne.ClassType ?? property.PropertyType).AssemblyQualifiedName);
                w.WriteEndElement();
            }
            BagAttribute bag = property.GetCustomAttribute<BagAttribute>();
            if (bag != null)
            {
                w.WriteStartElement("bag", Ns);
                w.WriteAttributeString("name", property.Name);
                if (bag.Cascade != null)
                    w.WriteAttributeString("cascade", bag.Cascade);
                w.WriteAttributeString("lazy", bag.Lazy.ToString().ToLowerInvariant());
                if (bag.OrderBy != null)
                    w.WriteAttributeString("order-by", bag.OrderBy);
                w.WriteAttributeString("inverse", XmlConvert.ToString(bag.Inverse));
                w.WriteStartElement("key", Ns);
                // Here every bag gets a key and a one-to-many child, so a [Bag] property without
                // [Key] or [OneToMany] ends in a NullReferenceException; the package can also map
                // bags of elements or many-to-many links.
                w.WriteAttributeString("column", property.GetCustomAttribute<KeyAttribute>().Column);
                w.WriteEndElement();
                w.WriteStartElement("one-to-many", Ns);
                w.WriteAttributeString("class", property.GetCustomAttribute<OneToManyAttribute>().ClassType.AssemblyQualifiedName);
                w.WriteEndElement();
                w.WriteEndElement();
            }
        }
    }
}
