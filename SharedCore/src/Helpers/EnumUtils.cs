using System;

namespace SharedCore.Helpers
{
    public static class EnumUtils
    {
        /// <summary>
        /// The enum value named (or numbered) by the text, ignoring case; defaultValue when the text
        /// names none.
        /// </summary>
        public static T ParseEnum<T>(this string value, T defaultValue) where T : struct, Enum
        {
            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out T result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// The enum value with this number; defaultValue when no value has it.
        /// </summary>
        public static T ParseEnum<T>(this int value, T defaultValue) where T : struct, Enum
        {
            object candidate = Enum.ToObject(typeof(T), value);
            return Enum.IsDefined(typeof(T), candidate) ? (T)candidate : defaultValue;
        }

        public static T ParseEnum<T>(this byte value, T defaultValue) where T : struct, Enum
        {
            return ParseEnum((int)value, defaultValue);
        }
    }
}
