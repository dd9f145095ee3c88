using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace briredor.Tools
{
    public static class EnumHelper
    {
        /// <summary>
        /// The text of the value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? name;
        }

        /// <summary>
        /// The value of T whose Description or name is text; the first value when none is.
        /// </summary>
        internal static T GetValue<T>(string text) where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().FirstOrDefault(x => x.GetDescription() == text || x.ToString() == text);
        }
    }
}
