// Stand-in for the typed decoder of the MiniJSON library that the project calls as
// MiniJSON.MiniJSON.JsonDecode<T>(target, json, flag) (not shipped with the project): it parses the text
// with Json.Deserialize and copies each key onto the public field of the same name, converting numbers,
// bools, strings, enums, lists, arrays and nested classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace MiniJSON
{
    public static class MiniJSON
    {
        /// <summary>
        /// Fills the public fields of target from the keys of a JSON object and returns target.
        /// Keys match field names exactly, or ignoring case when ignoreCase is true. Keys with no
        /// field are skipped; text that is not a JSON object leaves target as it is.
        /// </summary>
        public static T JsonDecode<T>(T target, string json, bool ignoreCase)
        {
            var dict = Json.Deserialize(json) as Dictionary<string, object>;
            if (dict != null && target != null)
                Fill(target, dict, ignoreCase);
            return target;
        }

        static void Fill(object target, Dictionary<string, object> dict, bool ignoreCase)
        {
            StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (KeyValuePair<string, object> pair in dict)
                {
                    if (string.Equals(pair.Key, field.Name, cmp))
                    {
                        field.SetValue(target, ConvertTo(pair.Value, field.FieldType, ignoreCase));
                        break;
                    }
                }
            }
        }

        static object ConvertTo(object value, Type type, bool ignoreCase)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null)
                type = underlying;

            if (type == typeof(object))
                return value;
            if (type == typeof(string))
            {
                if (value is string)
                    return value;
                if (value is IDictionary || value is IList)
                    return Json.Serialize(value);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                if (value is bool)
                    return value;
                if (value is string)
                {
                    string s = (string)value;
                    return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
                }
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            if (type.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(type, (string)value, true);
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

            if (type.IsArray)
            {
                var items = value as List<object> ?? new List<object>();
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(ConvertTo(items[i], elementType, ignoreCase), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var items = value as List<object> ?? new List<object>();
                Type elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(ConvertTo(item, elementType, ignoreCase));
                return list;
            }

            var dict = value as Dictionary<string, object>;
            if (dict == null)
                return null;
            object result = Activator.CreateInstance(type);
            Fill(result, dict, ignoreCase);
            return result;
        }
    }
}
