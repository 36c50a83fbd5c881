/*
 * Wraps a string-keyed dictionary of deserialized JSON values and reads fields from it, with
 * fallback values for missing keys. Parse turns text into a dictionary through MiniJSON's
 * Json.Deserialize, and the typed getters convert the boxed values. Nested objects and arrays come
 * back as new wrappers around the stored data. The DefGet methods apply a caller's default only
 * when a key is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiniJSON {
    public class JSONObject : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary <string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Initializes a new instance of the JSONObject class.
        /// </summary>
        public JSONObject(JSONObject other)
        {
            // Copies entries one level deep: nested dictionaries and lists are shared with the
            // source object, not duplicated.
            if (other != null)
            {
                foreach (KeyValuePair<string, object> pair in other.values)
                {
                    values[pair.Key] = pair.Value;
                }
            } 
        }

        public JSONObject(Dictionary<string, object> data)
        {
            if (data != null)
            {
                foreach (KeyValuePair<string, object> pair in data)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }

        public JSONObject(object data)
        {
            // Anything other than a string-keyed dictionary, including null, leaves the object
            // empty.
            if (data != null && data is Dictionary<string, object>)
            {
                Dictionary<string, object> t = data as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> pair in t)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }

        public int Length
        {
            get
            {
                return values.Count;
            }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public string GetString(string key)
        {
            if (!values.ContainsKey(key))
            {
                return string.Empty;
            }

            if (values[key] == null)
            {
                return string.Empty;
            }

            string s = values[key].ToString();
            // &amp; is replaced last, so "&amp;quot;" becomes "&quot;" and not a double quote.
            s = s.Replace("&quot;", "\"");
            s = s.Replace("&amp;", "&");
            return s;
        }

        public double GetNumber(string key)
        {
            if (!values.ContainsKey(key))
            {
                return 0;
            }

            if (values[key] == null)
            {
                return 0;
            }

            // A stored value whose text is "null" in any letter case also reads as 0.
            if (string.Compare(values[key].ToString(), "null", true) == 0)
            {
                return 0;
            }

            // The unboxing casts need a boxed long or double; a boxed int or a numeric string such
            // as "5" throws InvalidCastException.
            if (values[key] is long)
            {
                return (long)values[key];
            }

            return (double)values[key];
        }

        public int GetInt(string key)
        {
            // The double is truncated toward zero, so 3.9 gives 3 and -3.9 gives -3.
            return (int)GetNumber(key);
        }

        public float GetFloat(string key)
        {
            return (float)GetNumber(key);
        }

        public long GetLong(string key)
        {
            return (long)GetNumber(key);
        }

        public JSONObject GetObject(string key)
        {
            if (!values.ContainsKey(key))
            {
                return null;
            }

            // A key holding a non-object value gives an empty JSONObject, not null; the result is
            // a fresh copy, so adding keys to it does not change this object.
            return new JSONObject(values[key] as Dictionary<string, object>);
        }

        public bool GetBoolean(string key)
        {
            if (!values.ContainsKey(key))
            {
                return false;
            }

            if (values[key] == null)
            {
                return false;
            }

            if( values[key].GetType() == typeof(bool) )
                return (bool)values[key];

            // Non-bool values are judged by their text: "" and "0" are false and everything else
            // is true, so the string "false" reads as true and the number 0 as false.
            string o = values[key].ToString();

            if (o.Length < 1 || o == "0")
                return false;

            return true;
        }

        public JSONArray GetArray(string key)
        {
            if (!values.ContainsKey(key))
            {
                return null;
            }

            // JSONArray keeps the very list it is given, so unlike GetObject, changes through the
            // returned array reach this object's data; a non-list value gives an empty array.
            return new JSONArray(values[key] as List<object>);
        }

        public void Add(string key, object value)
        {
            values[key] = value;
        }

        public void Add(KeyValuePair<string, object> pair)
        {
            values[pair.Key] = pair.Value;
        }

        public static JSONObject Parse(string jsonString)
        {
            Dictionary<string, object> obj = Json.Deserialize(jsonString) as Dictionary<string, object>;
            // Null when the text does not deserialize to an object, for example when it holds a
            // top-level array.
            if (obj == null)
            {
                return null;
            }
            return new JSONObject(obj);
        }

        /// <summary>
        /// Serialize the current instance to a JSON text.
        /// </summary>
        /// <returns>A string containing the JSON text.</returns>
        public override string ToString()
        {
            // Serializes the raw stored values, so the &quot; and &amp; unescaping done by
            // GetString is not applied.
            return Json.Serialize(values);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        /// <summary>
        /// The default is used only for a missing key; a key present with a null value still gives
        /// false, 0 or an empty string from the underlying getter.
        /// </summary>
        public bool DefGetBool(string key, bool def = false)
        {
            if (ContainsKey(key))
            {
                return GetBoolean(key);
            }
            else
            {
                return def;
            }
        }

        public int DefGetInt(string key, int def = 0)
        {
            if (ContainsKey(key))
            {
                return GetInt(key);
            }
            else
            {
                return def;
            }
        }

        public string DefGetString(string key, string def)
        {
            if (ContainsKey(key))
            {
                return GetString(key);
            }
            else
            {
                return def;
            }
        }
    }

}
