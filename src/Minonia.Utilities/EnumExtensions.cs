using System;
using System.ComponentModel;
using System.Reflection;

namespace Minonia.Utilities
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the text of the member's [Description], or the member's name when it has none
        /// (or the number, for a value that is no member).
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
