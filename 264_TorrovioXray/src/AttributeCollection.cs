/*
 * Groups the attributes recorded for one type under their names, together with the name of that
 * type's base type, and can return them filtered by attribute kind. GetAttributesByType reads only
 * the per-kind index, not the name-keyed dictionary, so an attribute is returned there only once
 * it has been placed in that index.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Torrovio.Xray
{
    [JsonConverter(typeof(AttributeCollectionConverter))]
    public class AttributeCollection
    {
        /// <summary>
        /// Keyed by attribute name; TypeAttributeDictionary adds, replaces and removes entries here
        /// directly.
        /// </summary>
        public Dictionary<string, TypeAttribute> AttributeCollectionDictionary { get; set; } = new Dictionary<string, TypeAttribute>();

        [DefaultValue("")]
        public string BaseTypeName { get; set; } = string.Empty;

        [JsonIgnore]
        public Dictionary<AttributeTypesEnum, Dictionary<string, TypeAttribute>> AttributesByType { get; set; } = new Dictionary<AttributeTypesEnum, Dictionary<string, TypeAttribute>>();

        public AttributeCollection()
        {
        }

        public AttributeCollection(string baseTypeName)
        {
            BaseTypeName = baseTypeName;
        }

        /// <summary>
        /// Shallow copy: the new dictionaries are separate, but they hold the same TypeAttribute
        /// objects and the same inner per-kind dictionaries as other.
        /// </summary>
        public AttributeCollection(AttributeCollection other)
        {
            BaseTypeName = other.BaseTypeName;
            AttributeCollectionDictionary = new Dictionary<string, TypeAttribute>(other.AttributeCollectionDictionary);
            AttributesByType = new Dictionary<AttributeTypesEnum, Dictionary<string, TypeAttribute>>(other.AttributesByType);
        }

        /// <summary>
        /// Tests each flag separately, so Property | Synthetic returns the property attributes
        /// followed by the synthetic ones. A kind missing from the index adds nothing, and the
        /// result is always a new list, empty rather than null.
        /// </summary>
        public List<TypeAttribute> GetAttributesByType(AttributeTypesEnum types)
        {
            List<TypeAttribute> typeAttributes = new List<TypeAttribute>();
            if ((types & AttributeTypesEnum.Property) == AttributeTypesEnum.Property)
            {
                if (AttributesByType.ContainsKey(AttributeTypesEnum.Property))
                {
                    typeAttributes.AddRange(AttributesByType[AttributeTypesEnum.Property].Values);
                }
            }
            if ((types & AttributeTypesEnum.Synthetic) == AttributeTypesEnum.Synthetic)
            {
                if (AttributesByType.ContainsKey(AttributeTypesEnum.Synthetic))
                {
                    typeAttributes.AddRange(AttributesByType[AttributeTypesEnum.Synthetic].Values);
                }
            }
            return typeAttributes;
        }
    }
}
