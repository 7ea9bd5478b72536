/*
 * Represents one node in a tree of reflected properties, holding a PropertyInfo, a dotted
 * sub-property path, a parent link and an observable child list, plus flags that calling code
 * sets. Nodes sort by property name, ignoring case, and a shortened form of the path keeps only
 * its last two segments.
 */
namespace Torrovio.Automation.Design.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using Core.Shared.ViewModels;

    public class SubPropertyItemModel : ModelBindableBase, IComparable, IComparable<SubPropertyItemModel>
    {
        public PropertyInfo Property { get; set; }
        public String SubPropertyName { get; set; }
        public SubPropertyItemModel Parent { get; set; }
        /// <summary>
        /// Starts as an empty collection, so children can be added without a null check.
        /// </summary>
        public ObservableCollection<SubPropertyItemModel> Items { get; set; } = new ObservableCollection<SubPropertyItemModel>();

        public Boolean HasChildren { get; set; }
        public Boolean ChildrenProcessed { get; set; }
        public Boolean IsPlaceHolder { get; set; }

        public String SimpleSubPropertyName
        {
            get
            {
                // A null, empty or whitespace-only path yields an empty string.
                if (String.IsNullOrWhiteSpace(SubPropertyName))
                {
                    return String.Empty;
                }

                if (!SubPropertyName.Contains("."))
                {
                    return SubPropertyName;
                }

                var subProperties = SubPropertyName.Split('.');
                // A path with exactly two segments, such as "A.B", is already short and returned
                // unchanged.
                if (subProperties.Length <= 2)
                {
                    return SubPropertyName;
                }
                // For example, "A.B.C.D" splits into four parts and returns "C.D".
                return $"{subProperties[subProperties.Length - 2]}.{subProperties[subProperties.Length - 1]}";
            }
        }

        /// <summary>
        /// An object that is not a SubPropertyItemModel becomes null, so Compare returns 0 and
        /// treats it as equal.
        /// </summary>
        public int CompareTo(object obj) => Compare(obj as SubPropertyItemModel);
        public int CompareTo(SubPropertyItemModel other) => Compare(other);
        protected virtual int Compare(SubPropertyItemModel other)
        {
            // A missing Property on either side counts as equal instead of throwing.
            if (other == null || Property == null || other.Property == null)
            {
                return 0;
            }
            // An ordinal, case-insensitive comparison ranks "name" and "Name" as equal.
            return String.Compare(Property.Name, other.Property.Name, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
