/*
 * Describes one property of a class for ordered display: an index, the property name, a
 * description that defaults to the name, and an optional format specifier. The attribute can be
 * repeated and is inherited. CompareTo sorts instances by index and then by description.
 */
using System;

namespace RaltaRix.Adapters {
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class TargetDescriptionAttribute : Attribute, IComparable {
        public TargetDescriptionAttribute(int index, string propertyName) {
            // Blank means empty or whitespace only. Both null and blank raise
            // ArgumentNullException.
            if (propertyName == null || propertyName.Trim() == string.Empty) {
                throw new ArgumentNullException("propertyName", "Property name cannot be null or blank");
            }
            mIndex = index;
            mPropertyName = propertyName;
            mPropertyDescription = propertyName;
        }

        /// <summary>
        /// Runs the two-argument constructor first, which checks the name and sets the description
        /// to it, then replaces the description.
        /// </summary>
        public TargetDescriptionAttribute(int index, string propertyDescription, string propertyName) : this(index, propertyName) {
            if (propertyDescription == null || propertyDescription.Trim() == string.Empty) {
                throw new ArgumentNullException("propertyDescription", "Property description cannot be null or blank");
            }
            mPropertyDescription = propertyDescription;
        }

        /// <summary>
        /// FormatSpecifier stays null unless this constructor is used.
        /// </summary>
        public TargetDescriptionAttribute(int index, string propertyDescription, string propertyName, string formatSpecifier) : this(index, propertyDescription, propertyName) {
            if (formatSpecifier == null || formatSpecifier.Trim() == string.Empty) {
                throw new ArgumentNullException("formatSpecifier", "Format specifier cannot be null or blank");
            }
            mFormatSpecifier = formatSpecifier;
        }

        public int Index {
            get {
                return mIndex;
            }
        }

        public string PropertyDescription {
            get {
                return mPropertyDescription;
            }
        }

        public string PropertyName {
            get {
                return mPropertyName;
            }
        }

        public string FormatSpecifier {
            get {
                return mFormatSpecifier;
            }
        }

        public int CompareTo(object obj) {
            TargetDescriptionAttribute target = obj as TargetDescriptionAttribute;
            // A null argument sorts before this instance.
            if (obj == null) return 1;

            int result = Index.CompareTo(target.Index);
            // For example, indexes 2 and 5 give a negative result. Equal indexes fall back to
            // comparing the descriptions as strings.
            if (result == 0)
                return PropertyDescription.CompareTo(target.PropertyDescription);
            return result;

        }

        private int mIndex;
        private string mPropertyDescription;
        private string mPropertyName;
        private string mFormatSpecifier;
    }
}
