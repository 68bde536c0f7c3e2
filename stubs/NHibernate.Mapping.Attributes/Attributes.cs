// Stand-in for the NHibernate.Mapping.Attributes package (not served by the NuGet registry):
// only the attributes and members that the mapped classes use.
using System;

namespace NHibernate.Mapping.Attributes
{
    public enum CollectionLazy { True, False, Extra }

    /// <summary>
    /// Common base. The position is accepted as the mapped classes give it; HbmSerializer writes
    /// the elements in the order the hbm schema needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class BaseAttribute : Attribute
    {
        /// <summary>
        /// The position argument is dropped here, while the package's attributes keep it as a
        /// Position value that orders the elements written for one member.
        /// </summary>
        protected BaseAttribute(int position) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ClassAttribute : Attribute
    {
        public string Table { get; set; }
        public Type NameType { get; set; }
        public bool Lazy { get; set; }
    }

    public class IdAttribute : BaseAttribute
    {
        public IdAttribute(int position) : base(position) { }
        public string Name { get; set; }
        public string Column { get; set; }
        public Type TypeType { get; set; }
    }

    public class GeneratorAttribute : BaseAttribute
    {
        public GeneratorAttribute(int position) : base(position) { }
        public string Class { get; set; }
    }

    public class PropertyAttribute : BaseAttribute
    {
        public PropertyAttribute(int position) : base(position) { }
        public string Column { get; set; }
        public int Length { get; set; }
    }

    public class ColumnAttribute : BaseAttribute
    {
        public ColumnAttribute(int position) : base(position) { }
        public string Name { get; set; }
        public string Default { get; set; }
        public bool NotNull { get; set; }
    }

    public class ManyToOneAttribute : BaseAttribute
    {
        public ManyToOneAttribute(int position) : base(position) { }
        public string Column { get; set; }
        public bool NotNull { get; set; }
        public Type ClassType { get; set; }
    }

    public class KeyAttribute : BaseAttribute
    {
        public KeyAttribute(int position) : base(position) { }
        public string Column { get; set; }
    }

    public class BagAttribute : BaseAttribute
    {
        public BagAttribute(int position) : base(position) { }
        public string Cascade { get; set; }
        public CollectionLazy Lazy { get; set; }
        public string OrderBy { get; set; }
        public bool Inverse { get; set; }
        public bool Generic { get; set; }
    }

    public class OneToManyAttribute : BaseAttribute
    {
        public OneToManyAttribute(int position) : base(position) { }
        public Type ClassType { get; set; }
    }
}
