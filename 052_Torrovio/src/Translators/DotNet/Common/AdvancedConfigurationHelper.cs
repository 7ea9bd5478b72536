/*
 * Fetches the advanced-configuration JSON text through an adapter request whose answer arrives in
 * shared memory, and reads single values from that text by key. ParseIntConfiguration builds on
 * ParseStringConfiguration, which in turn builds on GetJSONValue. At each level, a missing, empty
 * or unusable value makes the method trace the reason, leave its out value empty or zero, and
 * return false. Invalid JSON is not caught, so JObject.Parse throws out through all three methods.
 */
using System;
using Newtonsoft.Json.Linq;
using Torrovio.Memory;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace Translators.DotNet.Common
{
  public class AdvancedConfigurationHelper
  {
    const string CLASS_NAME = "AdvancedConfigHelper";

    /// <summary>
    /// Processes `AdvancedConfiguration` property messages from the UA.
    /// </summary>
    public static bool GetAdvancedConfigJson(IntPtr responseWindow, out string jsonStr)
    {
      //  Get sharedmemory which holds the output data from the UA
      IntPtr handle = AdapterMessageHelper.SendAdapterRequest(
        AdapterRequestMessage.RequestType.AdapterProperty,
        AdapterRequestMessage.ItemName.AdvancedConfiguration,
        responseWindow);

      // A zero handle means no shared memory came back, so the out string is set to empty and
      // false is returned.
      if (handle == IntPtr.Zero)
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, string.Format(
            "{0}.GetAdvancedConfigJson: AdapterRequestMessage did not return a valid SharedMemory handle", CLASS_NAME));
        jsonStr = string.Empty;
        return false;
      }

      // The shared memory is disposed once the Unicode string has been read from it.
      using (SharedMemory sm = new SharedMemory(handle, true))
      {
        jsonStr = sm.ReadStringUnicode();
      }
      
      return true;
    }

    /// <summary>
    /// Gets the JSON value as JToken
    /// </summary>
    private static bool GetJSONValue(string jsonContent, string jsonKey, out JToken jsonValue)
    {
      if (string.IsNullOrEmpty(jsonContent))
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, string.Format(
            "{0}.GetJSONValue: AdvancedConfiguration property is not used", CLASS_NAME));
        jsonValue = null;
        return false;
      }
      // Throws for text that is not a JSON object, and this class does not catch the exception.
      JObject jsonObj = JObject.Parse(jsonContent);

      // Looks up a top-level property with exactly this name; nested keys are not searched.
      JProperty jsonProperty = jsonObj.Property(jsonKey);
      if (jsonProperty == null)
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, string.Format(
            "{0}.GetJSONValue: Key [{1}] not found in Content [{2}]", CLASS_NAME, jsonKey, jsonContent));
        jsonValue = null;
        return false;
      }

      jsonValue = jsonProperty.Value;
      return true;
    }

    /// <summary>
    /// Parses the Advanced-configuration JSON content to find the value for the specified Key
    /// </summary>
    public static bool ParseIntConfiguration(string jsonContent, string jsonKey, out int jsonValue)
    {
      jsonValue = 0;
      string jsonValueString;
      if (!ParseStringConfiguration(jsonContent, jsonKey, out jsonValueString))
        return false;

      // Example: {"Timeout":30} gives "30" and then 30. A value of "abc" or 3.5 fails TryParse,
      // which leaves jsonValue at 0.
      if (!int.TryParse(jsonValueString, out jsonValue))
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, string.Format(
            "{0}.ParseInt: Value string is not a valid Int [{1}]", CLASS_NAME, jsonValueString));
        return false;
      }
      return true;
    }


    /// <summary>
    /// Parses the Advanced-configuration JSON content to find the value for the specified Key
    /// </summary>
    public static bool ParseStringConfiguration(string jsonContent, string jsonKey, out string jTokenStr)
    {
      jTokenStr = string.Empty;

      //  Get the string parsed and assigned to jTokenStr
      JToken jToken;
      if (!GetJSONValue(jsonContent, jsonKey, out jToken))
        return false;

      if (jToken == null)
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, string.Format(
            "{0}.{1}: Null token for Key [{2}] in Content [{3}]", CLASS_NAME, "ParseString", jsonKey, jsonContent));
        return false;
      }

      // A string token yields its text without quotes, while objects and arrays yield their JSON.
      // A JSON null yields an empty string and so fails the check below.
      jTokenStr = jToken.ToString();
      if (string.IsNullOrEmpty(jTokenStr))
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, string.Format(
            "{0}.{1}: Null or empty string for Key [{2}] in Content [{3}]", CLASS_NAME, "ParseString", jsonKey, jsonContent));
        return false;
      }

      ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Trace, string.Format(
          "{0}.ParseString: {1} value is [{2}]", CLASS_NAME, jsonKey, jTokenStr));
      return true;
    }

  }
}
