// Stand-in for the maker's framework: a list filter, a sort field and a page of a list.
using System.Collections.Generic;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.util
{
    public class Expression
    {
        public string Name { get; set; }
        public Condition Condition { get; set; }
        /// <summary>The model property the filter applies to.</summary>
        public string PropertyName { get; set; }
        public string FieldName { get; set; }
        /// <summary>The filter value; null (or an empty list) means no filter.</summary>
        public object ExpValue { get; set; }
    }

    public class SortField
    {
        public enum Order { ASC, DESC }

        public string FieldName { get; set; }
        public Order SortOrder { get; set; }
    }

    public class Scroller<T>
    {
        public IList<T> RetList { get; set; }
    }
}
