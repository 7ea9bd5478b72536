/*
 * Turns the property section of the interaction config JSON into PropertyDefinition objects and
 * maps the config's type names to .NET types. ParseProperties deserializes each token and then
 * calls DeserializationComplete on it. That call uses GetTypeFromString to resolve the property's
 * Type, so both methods run for every property loaded.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Utility methods for interaction providers to consume the Interaction Config file.
    /// </summary>
    public static class InteractionParser
    {
        // Right now this method takes a Token as input because that was the easiest
        // route for deserializing the property section of the InteractionConfig.  If we find it to be cumbersome
        // for the consumers of this class, we could potentially overload with a string variant.
        public static List<PropertyDefinition> ParseProperties(JToken propertySectionToken)
        {
            if (propertySectionToken == null)
            {
                throw new ArgumentNullException("propertySectionToken");
            }

            var retVal = new List<PropertyDefinition>();

            // An array yields one definition per element, in array order, and an empty array
            // returns an empty list. Any other token is treated as a single definition, so that
            // branch always returns exactly one entry.
            if (propertySectionToken is JArray)
            {
                foreach (var tempToken in (JArray)propertySectionToken)
                {
                    // Each element is round-tripped through its JSON text so that
                    // PropertyDefinition's JsonProperty names such as "@Name" drive the mapping.
                    var newProp = JsonConvert.DeserializeObject<PropertyDefinition>(tempToken.ToString());
                    // This must run before the definition is added, since it fills Type and
                    // DefaultValue. It throws on a bad type or default, which aborts the whole
                    // parse.
                    newProp.DeserializationComplete();
                    retVal.Add(newProp);
                }
            }
            else
            {
                var newProp = JsonConvert.DeserializeObject<PropertyDefinition>(propertySectionToken.ToString());
                newProp.DeserializationComplete();
                retVal.Add(newProp);
            }

            return retVal;
        }

        public static Type GetTypeFromString(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName", "typeName cannot be null or empty");
            }

            // Matching ignores case, so "BOOL", "bool" and "Boolean" all give bool.
            if (string.Compare(typeName, "Boolean", StringComparison.InvariantCultureIgnoreCase) == 0
                || string.Compare(typeName, "bool", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return typeof(bool);
            }
            else if (string.Compare(typeName, "string", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return typeof(string);
            }
            else if (string.Compare(typeName, "Number", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return typeof(double);
            }
            else if (string.Compare(typeName, "Date", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return typeof(DateTime);
            }
            else
            {
                // Any name outside the four accepted ones, for example "int", fails here, so
                // callers get an ApplicationException rather than a null type.
                throw new ApplicationException("Unsupported Data Type: " + typeName);
            }
        }
    }
}
