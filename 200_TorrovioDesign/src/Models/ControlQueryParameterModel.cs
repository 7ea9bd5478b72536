/*
 * Describes a named query parameter whose kind is kept in two forms: the QueryParameterType enum,
 * which is serialized, and the CLR Type, which is excluded from JSON. A fixed table maps each
 * basic enum value to its CLR type. Setting RealType looks the type up in that table and falls
 * back to BrowsedType. Reading RealType rebuilds the type lazily from the enum for basic kinds.
 * TypeDisplayString turns either form into display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Models
{
    public class ControlQueryParameterModel
    {
        public ControlQueryParameterModel()
        {
        }

        /// <summary>
        /// Assigning through RealType rather than the field also sets Type; for example, passing
        /// typeof(bool) sets Type to Boolean.
        /// </summary>
        public ControlQueryParameterModel(string name, Type type)
        {
            this.Name = name;
            RealType = type;
        }

        public string Name { get; set; }
        public QueryParameterType Type { get; set; }

        /// <summary>
        /// Value, RealType and TypeDisplayString are not serialized, so only Name and Type go into
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public string Value { get; set; }

        [JsonIgnore]
        public Type RealType
        {
            get
            {
                // For BrowsedType nothing can be rebuilt from the table, so the getter returns the
                // last assigned type, or null after deserialization. Once a type is cached, it is
                // returned even if Type is later assigned directly.
                if (mRealType == null && Type != QueryParameterType.BrowsedType)
                {
                    mRealType = GetRealType(Type);
                }
                return mRealType;
            }
            set
            {
                mRealType = value;
                // Any type missing from the table, including null or typeof(long), becomes
                // BrowsedType.
                Type = GetQueryParameterType(mRealType);
            }
        }

        [JsonIgnore]
        public string TypeDisplayString
        {
            get
            {
                // Browsed types show their full CLR name, or null when no type has been set.
                if (Type == QueryParameterType.BrowsedType)
                {
                    return RealType?.FullName;
                }

                DisplayAttribute displayAttribute = Type.GetEnumAttribute<DisplayAttribute>() as DisplayAttribute;
                // Basic kinds use the Name of the DisplayAttribute found for the enum value and
                // fall back to the enum member name.
                return displayAttribute?.Name ?? Type.ToString();
            }
        }

        private Type mRealType;

        /// <summary>
        /// The table is used in both directions; its values are distinct, so the reverse search
        /// finds at most one key.
        /// </summary>
        private static readonly Dictionary<QueryParameterType, Type> mBasicTypeNames =
            new Dictionary<QueryParameterType, Type>
            {
                { QueryParameterType.String, typeof(string) },
                { QueryParameterType.Boolean, typeof(bool) },
                { QueryParameterType.Integer, typeof(int) },
                { QueryParameterType.Float, typeof(float) },
                { QueryParameterType.DateTime, typeof(DateTime) },
                { QueryParameterType.SensitiveData, typeof(SensitiveData) }
            };

        private Type GetRealType(QueryParameterType queryParameterType)
        {
            // Any enum value missing from the table throws ArgumentException. BrowsedType never
            // reaches this point because the getter filters it out first.
            if (!mBasicTypeNames.TryGetValue(queryParameterType, out Type realType))
            {
                throw new ArgumentException($"Unexpected type: {queryParameterType}.");
            }
            return realType;
        }

        private QueryParameterType GetQueryParameterType(Type type)
        {
            // Linear search by value over the six entries, comparing Type objects with ==.
            foreach (var item in mBasicTypeNames)
            {
                if (item.Value == type)
                {
                    return item.Key;
                }
            }
            return QueryParameterType.BrowsedType;
        }
    }
}
