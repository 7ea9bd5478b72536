/*
 * Json.NET converter that picks the TypeAttribute subclass from the token's AttributeType before
 * filling it. Property gives a PropertyTypeAttribute, Synthetic a SyntheticTypeAttribute, and any
 * other value the base TypeAttribute. The serializer then populates the chosen object from the
 * same token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    public class TypeAttributeConverter : JsonConverter<TypeAttribute>
    {
        public override TypeAttribute ReadJson(JsonReader reader, System.Type objectType, TypeAttribute existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A null or empty token yields null.
            if (!JsonUtility.IsNullOrEmpty(reader, out JToken attributeSourceToken))
            {
                var attrType = attributeSourceToken["AttributeType"].ToObject<AttributeTypesEnum>();
                TypeAttribute returnValue = new TypeAttribute();
                
                if(AttributeTypesEnum.Property.Equals(attrType))
                {
                    returnValue = new PropertyTypeAttribute();
                }
                else if(AttributeTypesEnum.Synthetic.Equals(attrType))
                {
                    returnValue = new SyntheticTypeAttribute();
                }

                serializer.Populate(attributeSourceToken.CreateReader(), returnValue);

                return returnValue;
            }

            return null;
        }

        /// <summary>
        /// Writing is off, so Json.NET serializes these objects its usual way.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, TypeAttribute value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
