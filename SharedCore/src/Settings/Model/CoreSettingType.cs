using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SharedCore.Settings.Model
{
    /// <summary>
    /// One setting: the key it is stored under, a display name, its type and the value it has
    /// until something is stored. Setting classes declare their settings as public static
    /// readonly fields of their own type.
    /// </summary>
    public class CoreSettingType
    {
        public CoreSettingType()
        {
        }

        public CoreSettingType(string settingKey, string name, object defaultValue, Type type)
        {
            this.SettingKey = settingKey;
            this.Name = name;
            this.DefaultValue = defaultValue;
            this.ValueType = type;
        }

        public string SettingKey { get; }

        public string Name { get; }

        public object DefaultValue { get; }

        public Type ValueType { get; }

        /// <summary>
        /// Every public static field of type T declared on T (and its bases).
        /// </summary>
        protected static IEnumerable<T> GetAll<T>() where T : CoreSettingType
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => (T)f.GetValue(null))
                .Where(s => s != null);
        }

        public override string ToString()
        {
            return SettingKey;
        }
    }

    public enum LoginNameCharacters
    {
        Alphanumeric,
        NumbersOnly
    }

    public enum PasswordCharacters
    {
        Alphanumeric,
        NumbersOnly
    }
}
