/*
 * Parses JSON text with Newtonsoft's JToken reader and converts the tree recursively into untyped
 * .NET collections, keeping date-like strings as plain strings.
 */
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Openlab.Utils
{
    public class JSON
    {
        // Object to Hashtable, array to ArrayList, values to string, int, long, double, bool or null;
        // null for null or invalid text.
        public object JsonDecode(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    // Without this, strings that look like dates would come back as DateTime
                    // values.
                    reader.DateParseHandling = DateParseHandling.None;
                    JToken token = JToken.ReadFrom(reader);
                    // A further token after the first value counts as invalid input, so "1 2"
                    // gives null, while trailing whitespace alone is accepted.
                    return reader.Read() ? null : Convert(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = Convert(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JTokenType.Integer:
                    object value = ((JValue)token).Value;
                    // Integers that fit 32 bits become int, such as 42; larger ones such as
                    // 3000000000 stay long, and ones beyond long arrive from the reader as
                    // BigInteger.
                    if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
                    {
                        return (int)(long)value;
                    }
                    return value;
                default:
                    // Floats, strings, booleans and null come back as the reader's own values:
                    // double, string, bool or null.
                    return ((JValue)token).Value;
            }
        }
    }
}
