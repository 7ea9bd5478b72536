/*
 * Helpers the converters use to decide whether a JSON value carries no data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    internal class JsonUtility
    {
        public static bool IsNullOrEmpty(JsonReader reader, out JToken jToken)
        {
            // checking if the whole JToken is empty or not
            jToken = JToken.Load(reader);
            // Loading the token consumes it from the reader, so callers must work from the out
            // token afterwards, not the reader.
            return IsNullOrEmpty(jToken);
        }

        public static bool IsNullOrEmpty(JToken token)
        {
            // This function works with certain objects in the json string. 
            // We are limited in functionality of customizing this function when called directly from the serializers,
            // as we dont have access to what values of the json are being sent in.
            if (token == null)
            {
                return true;
            }

            // Counts as empty: an array or object with no children, a zero-length string, or a
            // JSON null; whitespace strings, 0 and false are not empty.
            if (((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues) ||
                ((token.Type == JTokenType.String) && (token.ToString() == string.Empty)) ||
                (token.Type == JTokenType.Null))
            {
                return true;
            }

            return false;
        }
    }
}
