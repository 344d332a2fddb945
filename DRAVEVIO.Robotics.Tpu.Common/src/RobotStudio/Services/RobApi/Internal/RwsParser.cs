/*
 * GetAllProperties starts the walk with an empty prefix. AddProperties then recurses depth first,
 * extends the key with JoinKey at each level, and adds a pair only at leaf values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace RobotStudio.Services.RobApi.Internal
{
    internal static class RwsParser
    {
        /// <summary>
        /// Flattens a controller reply into key/value pairs in document order: names are joined
        /// with '.', array items by their index ("body.products.2.name"), values as text.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetAllProperties(JObject reply)
        {
            var result = new List<KeyValuePair<string, string>>();
            AddProperties(reply, string.Empty, result);
            return result;
        }

        private static void AddProperties(JToken token, string key, List<KeyValuePair<string, string>> result)
        {
            switch (token)
            {
                case JObject obj:
                    foreach (JProperty property in obj.Properties())
                        AddProperties(property.Value, JoinKey(key, property.Name), result);
                    break;
                case JArray array:
                    // Indexes are written with the invariant culture, so a key reads "items.10" on
                    // any locale.
                    for (int i = 0; i < array.Count; i++)
                        AddProperties(array[i], JoinKey(key, i.ToString(CultureInfo.InvariantCulture)), result);
                    break;
                case JValue value:
                    // A JSON null gives an empty string. Numbers are formatted invariantly too, so
                    // 1.5 stays "1.5" whatever the locale.
                    result.Add(new KeyValuePair<string, string>(key, Convert.ToString(value.Value, CultureInfo.InvariantCulture)));
                    break;
            }
        }

        /// <summary>
        /// An empty prefix marks the top level, so the first name stands alone instead of starting
        /// with a dot. An empty object or array adds no pair at all.
        /// </summary>
        private static string JoinKey(string prefix, string name) => prefix.Length == 0 ? name : prefix + "." + name;
    }
}
