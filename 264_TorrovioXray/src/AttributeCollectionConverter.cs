/*
 * Json.NET converter that reads an AttributeCollection and then builds its lookup of attributes
 * grouped by type. It populates the collection from the loaded token. It then walks
 * AttributeCollectionDictionary and files each attribute under its AttributeType and AttributeName
 * in AttributesByType. Writing is turned off, so Json.NET serializes this type its usual way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class AttributeCollectionConverter : JsonConverter<AttributeCollection>
    {
        public override AttributeCollection ReadJson(JsonReader reader, Type objectType, AttributeCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (!JsonUtility.IsNullOrEmpty(reader, out JToken attributeCollectionToken))
            {
                var attributeCollection = new AttributeCollection();

                serializer.Populate(attributeCollectionToken.CreateReader(), attributeCollection);

                var attributesByType = attributeCollection.AttributesByType;
                foreach (var attr in attributeCollection.AttributeCollectionDictionary.Values)
                {
                    if (!attributesByType.ContainsKey(attr.AttributeType))
                    {
                        attributesByType[attr.AttributeType] = new Dictionary<string, TypeAttribute>();
                    }

                    // Dictionary.Add throws if two attributes share a name within the same type.
                    attributesByType[attr.AttributeType].Add(attr.AttributeName, attr);
                }

                return attributeCollection;
            }

            // A JSON null, empty object or empty string yields null rather than an empty
            // collection.
            return null;
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, AttributeCollection value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
