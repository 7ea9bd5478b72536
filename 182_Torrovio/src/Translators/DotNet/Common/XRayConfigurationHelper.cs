/*
 * Reads single top-level keys out of a JSON configuration string using Newtonsoft's JObject.
 * ParseBoolConfiguration builds on ParseStringConfiguration and converts the returned text with
 * bool.TryParse. GetJSONValue returns the raw token instead of text. Empty content and missing
 * keys give false and are traced through ScoutInterop rather than thrown, while malformed JSON
 * from JObject.Parse is not caught here.
 */
using Torrovio.Interop;

namespace Translators.DotNet.Common
{
    /// <summary>
    /// This class contains all the helper functions for Xray config parsing
    /// </summary>
    public class XRayConfigurationHelper
    {        
        /// <summary>
        /// Deserialize the json based on the key and returns JToken value.
        /// </summary>
        /// <param name="jsonContent">json string to parse</param>
        /// <param name="jsonKey">json key that is to be searched for</param>
        /// <param name="jsonValue">Value corresponding to jsonKey</param>
        /// <returns>True: If Key found in Json, False: otherwise</returns>
        private static bool GetJSONValue(string jsonContent, string jsonKey, out Newtonsoft.Json.Linq.JToken jsonValue)
        {
            // A null or empty string returns false before any parsing, and the out value must
            // still be assigned on this path.
            if (string.IsNullOrEmpty(jsonContent))
            {
                ScoutInterop.Trace(TranslatorConstants.TraceSourceGeneral, TraceLevel.Info, "AdvancedConfigurationHelper.GetJSONValue: AdvancedConfiguration property is not used");
                jsonValue = null;
                return false;
            }
            
            // JObject.Parse throws on malformed JSON or when the root is not an object, and that
            // exception reaches the caller; Property looks only at the root's direct children,
            // never at nested keys.
            var rootJObject = Newtonsoft.Json.Linq.JObject.Parse(jsonContent);
            var valueJProperty = rootJObject.Property(jsonKey);
            if (valueJProperty == null)
            {
                ScoutInterop.Trace(TranslatorConstants.TraceSourceGeneral, TraceLevel.Info, "AdvancedConfigurationHelper.GetJSONValue: Key [{0}] not found in Content [{1}]", jsonKey, jsonContent);
                jsonValue = null;
                return false;
            }
            
            jsonValue = valueJProperty.Value;
            return true;
        }
        
        /// <summary>
        /// Parses the given content for Json key and returns the underlying string value.
        /// </summary>
        /// <param name="jsonContent">json string to parse</param>
        /// <param name="jsonKey">json key that is to be searched for</param>
        /// <param name="jsonValue">Value corresponding to jsonKey</param>
        /// <returns>True: If Key found in Json, False: otherwise</returns>
        public static bool ParseStringConfiguration(string jsonContent, string jsonKey, ref string jsonValue)
        {
            // Unlike GetJSONValue, this path writes no trace, and jsonValue keeps whatever the
            // caller passed in because it is a ref parameter.
            if (string.IsNullOrEmpty(jsonContent))
                return false;
            
            var rootJObject = Newtonsoft.Json.Linq.JObject.Parse(jsonContent);
            var valueJProperty = rootJObject.Property(jsonKey);
            if (valueJProperty == null)
            {
                ScoutInterop.Trace(TranslatorConstants.TraceSourceGeneral, TraceLevel.Debug, "XRayConfigurationHelper.ParseStringConfiguration: Null property for Key [{0}] in Content [{1}]", jsonKey, jsonContent);
                return false;
            }

            var jToken = valueJProperty.Value;
            if (jToken == null)
            {
                ScoutInterop.Trace(TranslatorConstants.TraceSourceGeneral, TraceLevel.Debug, "XRayConfigurationHelper.ParseStringConfiguration: Null token for Key [{0}] in Content [{1}]", jsonKey, jsonContent);
                return false;
            }
            
            // For a string token this gives the text without quotes, while objects and arrays come
            // back as formatted JSON text.
            jsonValue = jToken.ToString();
            return true;
        }

        /// <summary>
        /// Parses the given content for Json key and returns the underlying boolean value.
        /// </summary>
        /// <param name="jsonContent">json string to parse</param>
        /// <param name="jsonKey">json key that is to be searched for</param>
        /// <param name="jsonValue">Value corresponding to jsonKey</param>
        /// <returns>True: If Key found in Json, False: otherwise</returns>
        public static bool ParseBoolConfiguration(string jsonContent, string jsonKey, out bool jsonValue)
        {
            // The default of false means every failure path returns with jsonValue false.
            jsonValue = false;
            // A ref argument must be initialized before the call, and this value stays empty if
            // the string lookup fails.
            string jStringValue = string.Empty;
            if (ParseStringConfiguration(jsonContent, jsonKey, ref jStringValue))
            {
                // A JSON true value becomes "True" through the JValue's ToString, which TryParse
                // accepts, and the string "false" works as well; text such as "yes" fails here.
                if (bool.TryParse(jStringValue, out jsonValue))
                    return true;
            }
            
            // This trace is reached both when the key is missing and when the text is not a
            // boolean.
            ScoutInterop.Trace(TranslatorConstants.TraceSourceGeneral, TraceLevel.Debug, "XRayConfigurationHelper.ParseBoolConfiguration: Unable to convert to boolean for Key [{0}] in Content [{1}]", jsonKey, jsonContent);
            return false;
        }
    }
}
