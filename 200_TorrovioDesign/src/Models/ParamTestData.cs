/*
 * Holds one test parameter. Its text forms (ValueText, TypeName) are serialized, while the live
 * Value, Type and IsCustom are excluded from JSON. Equality and hashing use only Name, compared
 * without regard to case in the current culture. Sort order also places custom parameters after
 * the others. Clone makes a shallow copy, so the Value and Type objects are shared.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Torrovio.Design.Models
{
    [DebuggerDisplay("{Name,nq}")]
    public class ParamTestData : ICloneable, IComparable<ParamTestData>
    {
        public string Name { get; set; }

        public string AliasName { get; set; }

        public int Position { get; set; }

        public string ValueText { get; set; } 

        [JsonIgnore]
        public object Value { get; set; }

        public string TypeName { get; set; }

        [JsonIgnore]
        public Type Type { get; set; }

        public bool IsIn { get; set; }

        [JsonIgnore]
        public bool IsCustom { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        protected virtual int Compare(ParamTestData other)
        {
            // A null other or an empty name on either side counts as equal, so such items have no
            // defined position among the rest.
            if (other == null || string.IsNullOrEmpty(other.Name) || string.IsNullOrEmpty(Name))
            {
                return 0;
            }

            // Custom parameters sort after non-custom ones regardless of name: a custom "a"
            // follows a plain "b".
            if (IsCustom && !other.IsCustom)
            {
                return 1;
            }

            if (!IsCustom && other.IsCustom)
            {
                return -1;
            }            

            return string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
     
        }

        public int CompareTo(ParamTestData parameter)
        {
            return Compare(parameter);
        }

        /// <summary>
        /// Equality ignores IsCustom, Position and values, so items named "Id" and "ID" are equal.
        /// </summary>
        public override bool Equals(object parameter)
        {
            if (parameter is not ParamTestData other)
                return false;

            return string.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same comparer as Equals, so equal names hash alike; a null name hashes to
            // 0.
            return Name == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);
        }
    }
}
