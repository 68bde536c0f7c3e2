// Stand-in for the maker's framework: declares a list filter on a model property.
using System;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.util.attribute
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class CriterionElement : Attribute
    {
        /// <summary>The filter's name; the property's name when not given.</summary>
        public string expressionName;
        /// <summary>The field the filter reads; the property's name when not given.</summary>
        public string fieldName;

        public CriterionElement(Condition condition)
        {
            Condition = condition;
        }

        public Condition Condition { get; }
    }
}
