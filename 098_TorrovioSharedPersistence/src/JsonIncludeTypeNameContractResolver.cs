/*
 * Extends Json.NET's default contract resolution so that members and collection items tied to
 * JsonIncludeTypeNameAttribute are written and read with full type names, while everything else
 * keeps the serializer's own type-name setting.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Torrovio.Shared.Persistence
{
    /// <summary>
    /// Handles serializing and deserializing <see cref="JsonIncludeTypeNameAttribute"/> decorations
    /// </summary>
    /// <remarks>
    /// Enables the ability to declare JsonIncludeTypeNameAttribute at the class/property level to
    /// specify that type name details should be included in the JSON. This in turn enables
    /// polymorphic lists to be serialized/deserialized with their original types and also
    /// enables lists of interface types to be deserialized if they are included/specified.
    /// </remarks>
    class JsonIncludeTypeNameContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            return ApplyIncludeTypeNameAttribute(base.CreateProperty(member, memberSerialization));
        }

        protected override JsonArrayContract CreateArrayContract(Type objectType)
        {
            return ApplyIncludeTypeNameAttribute(base.CreateArrayContract(objectType));
        }

        private JsonProperty ApplyIncludeTypeNameAttribute(JsonProperty jsonProperty)
        {
            // Either marking counts: the attribute on the property's declared type itself, looked
            // up without inheritance, or the attribute on the member; for example, an
            // interface-typed property can be marked directly when the interface carries no
            // attribute.
            if (jsonProperty.PropertyType.GetCustomAttribute<JsonIncludeTypeNameAttribute>(false) != null ||
                jsonProperty.AttributeProvider.GetAttributes(typeof(JsonIncludeTypeNameAttribute), false).Count > 0)
            {
                jsonProperty.TypeNameHandling = TypeNameHandling.All;
            }
            return jsonProperty;
        }

        private JsonArrayContract ApplyIncludeTypeNameAttribute(JsonArrayContract contract)
        {
            // Untyped collections have no item type and are left unchanged; for typed ones, each
            // element gets a type name when the element type is marked.
            if (contract.CollectionItemType != null &&
                contract.CollectionItemType.GetCustomAttribute<JsonIncludeTypeNameAttribute>(false) != null)
            {
                contract.ItemTypeNameHandling = TypeNameHandling.All;
            }
            return contract;
        }
    }
}
