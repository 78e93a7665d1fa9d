/*
 * Converts an object's public properties to and from a "Name=value;Name=value" string.
 * ToKeyValueString formats each property, and ParseKeyValueString splits text back into pairs and
 * sets matching writable properties. Only string, int and bool are converted back. ToJSON returns
 * this key-value text, not JSON.
 */
using System;
using System.Reflection;
using System.Text;

namespace EvmeTor.Security.Uitls
{
    /// <summary>
    /// 简单的对象反序列化工具,该对象不支持序列化时使用.
    /// </summary>
    public class ObjParserUtil
    {
        public static string ToKeyValueString(object obj)
        {
            if (obj == null) return string.Empty;

            Type type = obj.GetType();
            PropertyInfo[] props = type.GetProperties();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < props.Length; i++)
            {
                PropertyInfo prop = props[i];
                object value = prop.GetValue(obj, null);
                string formatted = FormatValue(value);

                // Values are appended as-is, so a ';' inside a value is read back by
                // ParseKeyValueString as a pair separator.
                sb.Append(prop.Name).Append("=").Append(formatted);
                if (i < props.Length - 1)
                    sb.Append(";");
            }

            return sb.ToString();
        }


        private static string FormatValue(object value)
        {
            if (value == null) return "null";
            // Lower-casing gives "true"/"false", which ConvertTo reads back with a
            // case-insensitive check.
            if (value is bool) return value.ToString().ToLower();
            // Sortable format, e.g. 2000-01-02T03:04:05; ConvertTo has no DateTime branch, so such
            // values are not parsed back into a date.
            if (value is DateTime) return ((DateTime)value).ToString("s");
            return value.ToString();
        }

        public static void ParseKeyValueString(object target, string input)
        {
            if (target == null || string.IsNullOrEmpty(input)) return;

            Type type = target.GetType();
            string[] pairs = input.Split(';');

            foreach (string pair in pairs)
            {
                // A split limit of 2 keeps any further '=' in the value: "a=b=c" gives key "a" and
                // value "b=c".
                string[] kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length != 2) continue;

                string key = kv[0].Trim();
                string val = kv[1].Trim();

                // Matches a public property by exact, case-sensitive name; unknown or read-only
                // keys are ignored.
                PropertyInfo prop = type.GetProperty(key);
                if (prop != null && prop.CanWrite)
                {
                    object convertedValue = ConvertTo(val, prop.PropertyType);
                    prop.SetValue(target, convertedValue, null);
                }
            }
        }

        private static object ConvertTo(string value, Type targetType)
        {
            if (targetType == typeof(string)) return value;
            // Non-numeric text throws FormatException, which stops the remaining pairs from being
            // applied.
            if (targetType == typeof(int)) return int.Parse(value);
            // Any text other than "true" in any case becomes false.
            if (targetType == typeof(bool)) return value.ToLower() == "true";
            return null;
        }

        public static T ToObject<T>(string str)
        {
            T t = default(T);
            object boxed = t;
            // For value types the boxed default is non-null and gets parsed directly. A reference
            // type is only created when it is concrete and has a public parameterless constructor.
            if (boxed == null && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
                boxed = Activator.CreateInstance(typeof(T));
            ParseKeyValueString(boxed, str);
            // Returns default(T), which is null, when no instance could be created.
            return boxed == null ? t : (T)boxed;
        }

        public static string ToJSON(object obj)
        {
            return ToKeyValueString(obj);
        }
    }
}
