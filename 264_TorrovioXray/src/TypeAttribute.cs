/*
 * Provides the base attribute of a type: a name, a kind, a weight and a text value, plus a Ghost
 * and framework services that are attached only on runtime copies made by Clone. Subclasses
 * override Validate and UpdateValue to read a value from an object. All of them store it through
 * SetValue, which decides whether the new text is a real change and allows for a stored value that
 * may be a hash of the object's current value. Nested classes supply marker texts for null,
 * unreadable and never-assigned values.
 */
using System;
using Newtonsoft.Json;
using Torrovio.Xray.Cryptography;

namespace Torrovio.Xray
{
    [JsonConverter(typeof(TypeAttributeConverter))]
    public class TypeAttribute
    {
        public class NullValueClass
        {
            public override string ToString()
            {
                return "Ø"; // O with / through it
            }
        }

        public class InaccessibleClass
        {
            public override string ToString()
            {
                return "ØØ"; //O with / through it
            }
        }

        public class UnassignedValueClass
        {
            public override string ToString()
            {
                return "ØØØ"; //O with / through it
            }
        }

        protected const string ClassName = "TypeAttribute";

        /// <summary>
        /// Shared marker objects; only their ToString text is kept in Value, so comparisons against
        /// them go through ToString.
        /// </summary>
        public static object NullValue = new NullValueClass();

        public static object Inaccessible = new InaccessibleClass();

        public static object UnassignedValue = new UnassignedValueClass();

        public string AttributeName { get; set; } = string.Empty;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AttributeTypesEnum AttributeType
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as the unassigned marker text, which SetValue uses to treat the first assignment
        /// as no change.
        /// </summary>
        public string Value { get; set; } = UnassignedValue.ToString();

        public int Weight
        {
            get;
            set;
        }

        [JsonIgnore]
        public Ghost Ghost
        {
            get;
            set;
        }

        [JsonIgnore]
        public IFrameworkServices FrameworkServices
        {
            get;
            set;
        }

        public TypeAttribute()
        {
        }

        protected TypeAttribute(string attributeName, AttributeTypesEnum attributeType)
        {
            AttributeName = attributeName;
            AttributeType = attributeType;
        }

        /// <summary>
        /// Value is copied into a new string instance; Ghost and FrameworkServices are not copied.
        /// </summary>
        protected TypeAttribute(TypeAttribute other) : this()
        {
            AttributeName = other.AttributeName;
            AttributeType = other.AttributeType;
            Weight = other.Weight;
            Value = new string(other.Value.ToCharArray());
        }

        public virtual TypeAttribute Clone(Ghost ghost, IFrameworkServices frameworkServices)
        {
            TypeAttribute newTypeAttribute = new TypeAttribute(this)
            {
                Ghost = ghost,
                FrameworkServices = frameworkServices
            };
            return newTypeAttribute;
        }

        public override string ToString()
        {
            return $"{AttributeName} [{AttributeType}]";
        }

        /// <summary>
        /// Base versions report invalid and unchanged; subclasses override them.
        /// </summary>
        public virtual bool Validate()
        {
            return false;
        }

        public virtual bool UpdateValue(object instance)
        {
            return false;
        }

        /// <summary>
        /// Returns whether the new text counts as a change, and stores it unless it already equals
        /// the current value; null is stored as an empty string.
        /// </summary>
        public bool SetValue(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }

            bool changed = true;
            // The first assignment, which replaces the unassigned marker, is stored but not
            // reported as a change.
            if (Value.Equals(UnassignedValue.ToString()))
            {
                changed = false;
            }

            // Only with a live Ghost instance is the instance's current value read again and
            // hashed. If the result equals the stored Value, nothing is written and false is
            // returned. If the stored Value hashes to the new text, the text is stored but
            // reported unchanged. Example: with Value "abc" and new text equal to the hash of
            // "abc", the hash is written and false is returned.
            if (Ghost?.Instance != null)
            {
                object artifactValue = null;
                Ghost.FrameworkServices.GetAttributeValue(Ghost.Instance, AttributeName, out artifactValue);
                string instanceValue = artifactValue.ToString();
                string instanceHash = XrayHash.Hash(instanceValue);

                // if the new value equals the instance value it might have been hashed,
                // so the hashed form is stored.
                if (instanceValue.Equals(value))
                {
                    value = instanceHash;
                }

                if (Value.Equals(value))
                {
                    return false;
                }
                else
                {
                    string selfHashed = XrayHash.Hash(Value);
                    if (selfHashed.Equals(value))
                    {
                        changed = false;
                    }
                }
            }

            Value = new string(value.ToCharArray());

            return changed;
        }
    }
}
