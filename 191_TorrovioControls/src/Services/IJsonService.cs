/*
 * Serializes and deserializes objects and reads or sets single values inside JSON text; each call
 * returns a bool and hands its result through an out parameter.
 */
using System;

namespace Torrovio.Controls.Services;

public interface IJsonService
{
    bool SerializeObject(object objectToSerialize, out string jsonString);

    /// <summary>
    /// The typeString this method gives out matches the typeString input of DeserializeObject, so
    /// an object can be rebuilt from the pair.
    /// </summary>
    bool SerializeObject(object objectToSerialize, out string jsonString, out string typeString);

    bool DeserializeObject(string jsonString, string typeString, out object deserializedObject);

    bool DeserializeObject(string jsonString, Type objectType, out object deserializedObject);

    bool GetValueFromJSON(string jsonString, string jsonKey, out string parsedValue);

    /// <summary>
    /// Strings cannot be changed, so the edited JSON comes back as newJsonString and jsonString
    /// stays as it was.
    /// </summary>
    bool SetValueInJSON(string jsonString, string jsonKey, string jsonValue, out string newJsonString);
}
