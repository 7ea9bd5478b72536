/*
 * Wraps Newtonsoft.Json for callers that want a success flag instead of exceptions. Objects are
 * serialized to a JSON string plus their assembly-qualified type name, and that pair can be turned
 * back into an object. Single values can be read or written by dotted path. Missing or blank
 * required arguments throw before any work, but failures inside the JSON calls are logged through
 * the injected logger and reported as false. Every method is stateless, and the logger is the only
 * shared field.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Controls.Services
{
    [Service(typeof(IJsonService), ServiceType.Bean)]
    [ToolboxBitmap(typeof(IJsonService), "JsonUtils.bmp")]
    public class JsonService : IJsonService
    {
        /// <summary>
        /// Receives an error entry, with the exception attached, for every failure caught below.
        /// </summary>
        readonly ILogger mLogger;

        public JsonService(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Same as the three-argument overload, with the type name discarded; a null object still
        /// throws.
        /// </summary>
        public bool SerializeObject(object objectToSerialize, out string jsonString)
        {
            return SerializeObject(objectToSerialize, out jsonString, out _);
        }

        public bool SerializeObject(object objectToSerialize, out string jsonString, out string typeString)
        {
            typeString = string.Empty;
            jsonString = string.Empty;

            if (objectToSerialize == null)
                throw new ArgumentNullException(nameof(objectToSerialize));

            try
            {
                // The assembly-qualified name is what the string-typed DeserializeObject hands to
                // Type.GetType, so the two output strings form a round trip.
                typeString = objectToSerialize.GetType().AssemblyQualifiedName;
                jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(objectToSerialize);
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<JsonService>(RuntimeLoggerConsts.CONTROLS, ex, $"{nameof(JsonService)}.{nameof(SerializeObject)} - Exception while serializing object.");
                // On failure the outputs carry the exception's short type name and its message
                // instead of a type and JSON, so callers must check the result before using them.
                typeString = ex.GetType().Name;
                jsonString = ex.Message;
                return false;
            }
        }

        public bool DeserializeObject(string jsonString, string typeString, out object deserializedObject)
        {
            deserializedObject = null;
            
            if (string.IsNullOrWhiteSpace(jsonString))
                throw new ArgumentNullException(nameof(jsonString));

            if (string.IsNullOrWhiteSpace(typeString))
                throw new ArgumentNullException(nameof(typeString));

            // Type.GetType returns null for a name it cannot resolve, and that is turned into
            // ArgumentException. This happens outside the try, so the caller gets the exception
            // rather than false.
            Type t = Type.GetType(typeString);

            if (t == null)
                throw new ArgumentException("Invalid type name.", nameof(typeString));

            try
            {
                deserializedObject = JsonConvert.DeserializeObject(jsonString, t);
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<JsonService>(RuntimeLoggerConsts.CONTROLS, ex, $"{nameof(JsonService)}.{nameof(DeserializeObject)} - Exception while deserializing object.");
                return false;
            }
        }

        public bool DeserializeObject(string jsonString, System.Type objectType, out object deserializedObject)
        {
            deserializedObject = null;

            if (string.IsNullOrWhiteSpace(jsonString))
                throw new ArgumentNullException(nameof(jsonString));

            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));

            try
            {
                deserializedObject = JsonConvert.DeserializeObject(jsonString, objectType);
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<JsonService>(RuntimeLoggerConsts.CONTROLS, ex, $"{nameof(JsonService)}.{nameof(DeserializeObject)} - Exception while deserializing object.");
                return false;
            }
        }

        public bool GetValueFromJSON(string jsonString, string jsonKey, out string parsedValue)
        {
            parsedValue = string.Empty;

            if (string.IsNullOrWhiteSpace(jsonString))
                throw new ArgumentNullException(nameof(jsonString));

            if (string.IsNullOrWhiteSpace(jsonKey))
                throw new ArgumentNullException(nameof(jsonKey));

            try
            {
                // JObject.Parse accepts only an object at the top level; an array or a bare value
                // throws and yields false.
                JToken value = JObject.Parse(jsonString);
                // SelectToken takes a JSON path such as "a.b[0]". When nothing matches it returns
                // null, ToString then throws, and the catch reports false. A string token gives
                // its raw text without quotes, while an object or array gives its indented JSON.
                parsedValue = value.SelectToken(jsonKey).ToString();
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<JsonService>(RuntimeLoggerConsts.CONTROLS, ex, $"{nameof(JsonService)}.{nameof(GetValueFromJSON)} - Exception while parsing JSON value.");
                return false;
            }

        }

        public bool SetValueInJSON(string jsonString, string jsonKey, string jsonValue, out string newJsonString)
        {
            newJsonString = string.Empty;

            if (string.IsNullOrWhiteSpace(jsonString))
                throw new ArgumentNullException(nameof(jsonString));

            if (string.IsNullOrWhiteSpace(jsonKey))
                throw new ArgumentNullException(nameof(jsonKey));

            // A blank value is rejected, so this method cannot write an empty string.
            if (string.IsNullOrWhiteSpace(jsonValue))
                throw new ArgumentNullException(nameof(jsonValue));

            try
            {
                JObject json = JObject.Parse(jsonString);

                JToken currentNode = json;

                // The key is split on dots and walked one segment at a time, and each missing
                // segment is created as an empty object so deeper segments have a parent. For
                // example, key "a.b" with value "x" on {} first builds {"a":{"b":{}}}, then
                // replaces the innermost object, giving {"a":{"b":"x"}}.
                foreach (string s in jsonKey.Split('.'))
                {
                    // Each segment is read with SelectToken but created through the indexer. Going
                    // below an existing value that is not an object makes the indexer assignment
                    // throw, which is reported as false.
                    if (currentNode.SelectToken(s) == null)
                        currentNode[s] = new JObject();

                    currentNode = currentNode.SelectToken(s);
                }

                // The value is always stored as a JSON string, even when it looks like a number or
                // true.
                currentNode.Replace(new JValue(jsonValue));
                // ToString writes indented JSON, so the output's layout can differ from the
                // input's.
                newJsonString = json.ToString();
                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<JsonService>(RuntimeLoggerConsts.CONTROLS, ex, $"{nameof(JsonService)}.{nameof(SetValueInJSON)} - Exception while setting JSON value.");
                return false;
            }
        }
    }
}
