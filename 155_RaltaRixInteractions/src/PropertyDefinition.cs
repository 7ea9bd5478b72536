/*
 * Describes one context property from the interaction config: the name, type name and raw default
 * read from JSON, plus the resolved Type and converted DefaultValue. DeserializationComplete must
 * run after JSON deserialization to fill those two, and ParseProperties calls it for each
 * definition.
 */
using System;
using Newtonsoft.Json;
using RaltaRix.ComponentModel;

namespace RaltaRix.Interactions
{
    public class PropertyDefinition
    {
        [JsonProperty("@Name")]
        public string Name { get; set; }

        [JsonProperty("@Type")]
        public string TypeName { get; set; }
        public Type Type { get; private set; }

        [JsonProperty("@Default")]
        public object DefaultText { get; set; }

        // the "DefaultText" property can be deserialized from Json, but we still want 
        // to convert this to a usable type upon deserialization. 
        public object DefaultValue { get; private set; }

        public void DeserializationComplete()
        {
            if (string.IsNullOrEmpty(TypeName))
            {
                throw new ApplicationException("TypeName cannot be empty");
            }

            // An unsupported type name throws from here, before the try block, so that exception
            // reaches the caller unwrapped.
            Type = InteractionParser.GetTypeFromString(TypeName);

            try
            {
                DefaultValue = ConvertHelper.ConvertTo(DefaultText, Type, true);
                Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.INTERACTION_HOST,
                    string.Format("Setting Context Default Value for Property: '{0}'. Type: '{1}', Value: '{2}'", Name, TypeName, DefaultValue));
            }
            catch
            {
                // Any conversion failure is replaced by an ApplicationException naming the
                // property, its raw default and its type. The original exception is not kept.
                throw new ApplicationException(
                    string.Format("Error loading default value for Context Property: '{0}' in InteractionConfig file.  '{1}' is not a valid '{2}'.",
                    this.Name, this.DefaultText, this.TypeName));
            }
        }
    }
}
