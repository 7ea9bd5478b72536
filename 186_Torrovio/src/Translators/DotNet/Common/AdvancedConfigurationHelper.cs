/*
 * Fetches advanced configuration as JSON and reads single keys from it. GetAdvancedConfigJson asks
 * the adapter for the data and reads the reply as a Unicode string from shared memory.
 * ParseStringConfiguration and ParseIntConfiguration then pull one top-level key from that string.
 * Each of them parses the whole JSON again on every call. Every outcome is reported through a bool
 * and an out value, with defaults set first.
 */
using System;
using Newtonsoft.Json.Linq;

using Torrovio.Interop;
using Torrovio.Remoting;
using Torrovio.Memory;

namespace Translators.DotNet.Common
{
    /// <summary>
    /// This class is responsible for parsing all advanced configuration settings provided by
    /// the client which will determine the translator's behavior at a code level.
    /// End clients should not be impacted by changing these values unless they are debugging.
    /// This config makes it possibly to change behaviors on site without rebuilding translators.
    /// 
    /// The actual config values from the client are read here from a shared memory buffer
    /// in a JSON serialized fashion.
    /// This is a general catch all class for all SCT .Net translators (Forms, WPF, WinRT).
    /// </summary>
    public class AdvancedConfigurationHelper
    {
        private const string CLASS_NAME = "AdvancedConfigHelper";

        /// <summary>
        /// Sends the request with the given response window and reads the reply from the shared
        /// memory handle it returns.
        /// </summary>
        public static bool GetAdvancedConfigJson(System.IntPtr responseWindow, out string jsonStr)
        {
            IntPtr bufferHandle = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.GET_DOTNET_ADVANCED_CONFIG_DATA,
                AdapterRequestMessage.ItemName.DotnetAdvancedConfigFileTransfer,
                responseWindow);

            // A zero handle means no data was shared, so the out string is empty and the method
            // returns false.
            if (bufferHandle == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Info, "AdvancedConfigHelper.GetAdvancedConfigJson: AdapterRequestMessage did not return a valid SharedMemory handle");
                jsonStr = string.Empty;
                return false;
            }

            // Disposing the SharedMemory wrapper after one read means it lives only for this call.
            using (SharedMemory shared = new SharedMemory(bufferHandle, isReader: true))
            {
                jsonStr = shared.ReadStringUnicode();
            }

            return true;
        }

        /// <summary>
        /// Empty or null content returns false without parsing. Malformed JSON, or a root that is
        /// not an object, makes JObject.Parse throw. That exception is not caught here or by the
        /// public parse methods.
        /// </summary>
        private static bool GetJSONValue(string jsonContent, string jsonKey, out JToken jsonValue)
        {
            if (string.IsNullOrEmpty(jsonContent))
            {
                ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Verbose, "AdvancedConfigHelper.GetJSONValue: AdvancedConfiguration property is not used");
                jsonValue = null;
                return false;
            }

            // JSON.NET will throw if there is null or whitespace before and include the '['
            JObject jsonObj = JObject.Parse(jsonContent);
            JProperty jProp = jsonObj.Property(jsonKey);
            if (jProp == null)
            {
                ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Verbose, "{0}.GetJSONValue: Key [{1}] not found in Content [{2}]", CLASS_NAME, jsonKey, jsonContent);
                jsonValue = null;
                return false;
            }

            jsonValue = jProp.Value;
            return true;
        }

        /// <summary>
        /// The token's text must parse as an Int32. For example "42" gives 42, while "abc" or "1.5"
        /// returns false and leaves the value at 0.
        /// </summary>
        public static bool ParseIntConfiguration(string jsonContent, string jsonKey, out int jsonValue)
        {
            jsonValue = 0;
            string tokenValue;
            if (!ParseStringConfiguration(jsonContent, jsonKey, out tokenValue))
            {
                return false;
            }

            if (!Int32.TryParse(tokenValue, out jsonValue))
            {
                ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Info, $"{CLASS_NAME}.ParseInt: Value string is not a valid Int [{tokenValue}]");
                return false;
            }

            return true;
        }

        public static bool ParseStringConfiguration(string jsonContent, string jsonKey, out string jTokenStr)
        {
            jTokenStr = string.Empty;

            JToken jsonValue;
            if (!GetJSONValue(jsonContent, jsonKey, out jsonValue))
            {
                return false;
            }

            if (jsonValue == null)
            {
                ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Info, "{0}.{1}: Null token for Key [{2}] in Content [{3}]", CLASS_NAME, "ParseString", jsonKey, jsonContent);
                return false;
            }

            // A token that renders as empty text is rejected below. A non-empty value is logged at
            // Debug level and returned.
            jTokenStr = jsonValue.ToString();
            if (string.IsNullOrEmpty(jTokenStr))
            {
                ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Info, "{0}.{1}: Null or empty string for Key [{2}] in Content [{3}]", CLASS_NAME, "ParseString", jsonKey, jsonContent);
                return false;
            }

            ScoutInterop.Trace(TraceSource.BrokerFramework, TraceLevel.Debug, $"{CLASS_NAME}.ParseString: {jsonKey} value is [{jTokenStr}]");
            return true;
        }
    }
}
