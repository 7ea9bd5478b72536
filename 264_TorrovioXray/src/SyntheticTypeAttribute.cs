/*
 * Defines an attribute whose value comes from the framework services' named-attribute lookup
 * rather than from reflection, with rules for when a new reading counts as a change. The first
 * reading is only a baseline, a static attribute freezes after it, and one built with a default
 * value stays quiet until the value first differs from that default. Clone carries these flags
 * over, since the copy constructor copies only the base fields.
 */
using System;
using System.Linq;
using RaltaRix;

namespace Torrovio.Xray
{
    public class SyntheticTypeAttribute : TypeAttribute
    {
        protected const string ClassName = "SyntheticTypeAttribute";

        /// <summary>
        /// When true, UpdateValue stops reading once ValueSet is true, so the first recorded value
        /// is kept.
        /// </summary>
        public bool StaticValue { get; set; }

        public string DefaultValue { get; set; } = string.Empty;

        public bool ValueSet
        {
            get;
            set;
        }

        public bool WaitForDefaultToChange
        {
            get;
            set;
        }

        public SyntheticTypeAttribute()
        {
            AttributeType = AttributeTypesEnum.Synthetic;
        }

        public SyntheticTypeAttribute(string attributeName) : this()
        {
            AttributeName = attributeName;
        }

        public SyntheticTypeAttribute(string attributeName, bool staticValue) : this(attributeName)
        {
            StaticValue = staticValue;
        }

        /// <summary>
        /// Example: with defaultValue "0", readings of "0" return false until the first different
        /// reading clears WaitForDefaultToChange.
        /// </summary>
        public SyntheticTypeAttribute(string attributeName, string defaultValue) : this(attributeName)
        {
            WaitForDefaultToChange = true;
            DefaultValue = defaultValue;
        }

        public SyntheticTypeAttribute(SyntheticTypeAttribute other) : base(other)
        {
        }

        public override TypeAttribute Clone(Ghost ghost, IFrameworkServices frameworkServices)
        {
            SyntheticTypeAttribute newTypeAttribute = new SyntheticTypeAttribute(this)
            {
                Ghost = ghost,
                Value = Value, //Copy Artifact value from original into new copy
                FrameworkServices = frameworkServices,
                ValueSet = ValueSet,
                StaticValue = StaticValue,
                WaitForDefaultToChange = WaitForDefaultToChange,
                DefaultValue = DefaultValue
            };
            
            return newTypeAttribute;
        }

        /// <summary>
        /// Always valid, because no type member is looked up.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }

        public override bool UpdateValue(object instance)
        {
            if (Ghost == null)
            {
                return false;
            }

            if (instance == null)
            {
                return false;
            }

            if (StaticValue)
            {
                if (ValueSet)
                {
                    return false;
                }
            }

            object attributeValue;
            // A failed lookup stores the inaccessible marker and returns straight away, skipping
            // the default and baseline checks below, so ValueSet is left as it was.
            if(!FrameworkServices.GetAttributeValue(instance, AttributeName, out attributeValue))
            {
                attributeValue = Inaccessible;
                return SetValue(attributeValue.ToString());
            }
            
            if(attributeValue == null)
            {
                attributeValue = NullValue;
            }

            var changed = SetValue(attributeValue.ToString());
            if (WaitForDefaultToChange)
            {
                // Compares the stored form after SetValue, which may be a hash of the reading
                // rather than the reading itself.
                if (Value.Equals(DefaultValue))
                {
                    return false;
                }
                else
                {
                    WaitForDefaultToChange = false;
                }
            }


            // The first reading that gets this far only sets the baseline and reports no change;
            // later readings report what SetValue returned. With StaticValue set, the check above
            // then makes every further call return false.
            if (!ValueSet)
            {
                ValueSet = true;
                return false;
            }

            return changed;
        }
    }
}
