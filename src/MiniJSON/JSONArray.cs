using System.Collections.Generic;
using System.Collections;

namespace MiniJSON
{
    /// <summary>
    /// Wraps the List&lt;object&gt; that MiniJSON produces for a JSON array.
    /// </summary>
    public class JSONArray : IEnumerable<object>
    {
        private readonly List<object> values = new List<object>();

        public JSONArray()
        {
        }

        /// <summary>
        /// Only a List&lt;object&gt; is adopted, and it is shared rather than copied. Any other
        /// value leaves the array empty.
        /// </summary>
        public JSONArray(object data)
        {
            if (data != null && data is List<object>)
            {
                List<object> t = data as List<object>;
                if (t != null)
                {
                    values = t;
                }
                else
                {
                    values = new List<object>();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the JSONArray class.
        /// </summary>
        public JSONArray(JSONArray array)
        {
            // Element references are copied into a new list, so adding to or removing from one
            // array does not change the other.
            if (array != null)
            {
                foreach (object item in array.values)
                {
                    values.Add(item);
                }
            }
        }

        /// <summary>
        /// The list is shared, not copied. A null list gives an empty array.
        /// </summary>
        public JSONArray(List<object> list)
        {
            if (list != null)
            {
                values = list;
            }
            else
            {
                values = new List<object>();
            }
        }

        /// <summary>
        /// Adds the specified value to the JSONArray.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Add(object value)
        {
            values.Add(value);
        }

        public void Remove(object value)
        {
            values.Remove(value);
        }

        public int Length
        {
            get { return values.Count; }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An enumerator that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public IEnumerator<object> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public static JSONArray Parse(string jsonString)
        {
            // Invalid JSON or a non-array top level gives an empty array, never null.
            // JSONObject.Parse returns null in those cases.
            List <object> obj = Json.Deserialize(jsonString) as List<object>;
            return new JSONArray(obj);
        }
    }
}
