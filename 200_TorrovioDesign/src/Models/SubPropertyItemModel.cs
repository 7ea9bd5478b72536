/*
 * Node in a tree of properties and sub-properties, with a parent link, sorted child items, and
 * flags for lazy child loading and placeholders. SimpleSubPropertyName shortens a dotted path to
 * its last two segments for display. Items compare by the name of their PropertyInfo without
 * regard to case, and count as equal whenever either property is missing.
 */
using System;
using System.Reflection;
using IComparable = System.IComparable;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
    public class SubPropertyItemModel : ModelBindableBase, IComparable, IComparable<SubPropertyItemModel>
    {
        public PropertyInfo Property { get; set; }

        public string SubPropertyName { get; set; }

        public SubPropertyItemModel Parent { get; set; }

        public bool HasChildren { get; set; }

        public bool ChildrenProcessed { get; set; }

        public SortedObservableCollection<SubPropertyItemModel> Items { get; set; } = new SortedObservableCollection<SubPropertyItemModel>();

        public bool IsPlaceHolder { get; set; }

        public string SimpleSubPropertyName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SubPropertyName))
                {
                    return string.Empty;
                }

                //Check for '.' as we need a limited version if we are displaying context properties
                if (SubPropertyName.IndexOf(".", StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    return SubPropertyName;
                }
                // "A.B.C.D" splits into four parts, so the last two give "C.D"; "A.B" and "A" are
                // returned whole.
                string[] subPropertyArray = SubPropertyName.Split('.');
                int arrayLength = subPropertyArray.Length;
                if (arrayLength <= 2)
                {
                    //This is a global property with the context being the full name 
                    return SubPropertyName;
                }
                // Index of the second-to-last segment. The array has at least three parts here, so
                // the index is 1 or more.
                arrayLength = arrayLength - 2;
                return subPropertyArray[arrayLength] + "." + subPropertyArray[arrayLength + 1];
            }
        }

        #region Comparable methods

        public int CompareTo(object obj)
        {
            // An object of another type becomes null through the as cast, so it compares as equal
            // (0).
            var other = obj as SubPropertyItemModel;
            return Compare(other);
        }

        public int CompareTo(SubPropertyItemModel other)
        {
            return Compare(other);
        }

        protected virtual int Compare(SubPropertyItemModel other)
        {
            // Missing properties return 0, so such items have no defined order relative to others.
            if ((other == null) || (Property == null) || (other.Property == null)) return 0;

            // Ordinal comparison that ignores case: "Age" sorts before "name".
            return string.Compare(Property.Name, other.Property.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Comparable methods
    }
}
