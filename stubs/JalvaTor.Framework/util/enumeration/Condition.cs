// Stand-in for the maker's framework: filter conditions and enum member colours.
using System;
using System.Drawing;
using System.Reflection;

namespace JalvaTor.Framework.util.enumeration
{
    public enum Condition
    {
        EQUALS, EQUALS_IGNORECASE, LIKE, LIKEFORWARD, LIKEANY, BIGGER_EQUALTHAN, SMALLER_EQUALTHAN
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumColorAttribute : Attribute
    {
        public EnumColorAttribute(string colorName)
        {
            ColorName = colorName;
        }

        public string ColorName { get; }
    }

    public static class EnumColorExtensions
    {
        /// <summary>The colour the member's EnumColor names; black for a value with none.</summary>
        public static Color GetColor(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            EnumColorAttribute color = field == null ? null : field.GetCustomAttribute<EnumColorAttribute>();
            return color == null ? Color.Black : Color.FromName(color.ColorName);
        }
    }
}
