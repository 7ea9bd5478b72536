/*
 * Holds one error reported against a design component, with its name, identity, message and error
 * type, and defines a sort order for such errors. Both CompareTo overloads route to the virtual
 * Compare, so a subclass changes the order in one place. Named components sort before unnamed ones
 * and by name; unnamed ones fall back to their identity.
 */
using System;

namespace Torrovio.Automation.Design.Models
{
    public class DesignComponentErrorModel : IComparable, IComparable<DesignComponentErrorModel>
    {
        /// <summary>
        /// Name of the component
        /// </summary>
        public String ComponentName { get; set; }

        /// <summary>
        /// The unique id of the component
        /// </summary>
        public global::RaltaRix.Design.ComponentIdentity UniqueId { get; set; }

        /// <summary>
        /// The error message details
        /// </summary>
        public String ErrorMessage { get; set; }

        /// <summary>
        /// The type of error
        /// </summary>
        public String ErrorType { get; set; }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            return Compare(obj as DesignComponentErrorModel);
        }

        public int CompareTo(DesignComponentErrorModel other)
        {
            return Compare(other);
        }

        /// <summary>
        /// A null other sorts after this instance, since -1 is returned.
        /// </summary>
        protected virtual int Compare(DesignComponentErrorModel other)
        {
            if (other == null)
            {
                return -1;
            }

            // Names win over identities: if exactly one side has a name, the named one comes
            // first, so "Grid" against an empty name gives -1.
            if (!string.IsNullOrEmpty(ComponentName) && string.IsNullOrEmpty(other.ComponentName))
            {
                return -1;
            }

            if (string.IsNullOrEmpty(ComponentName) && !string.IsNullOrEmpty(other.ComponentName))
            {
                return 1;
            }

            if (!string.IsNullOrEmpty(ComponentName) && !string.IsNullOrEmpty(other.ComponentName))
            {
                // When both are named, the result is the case-insensitive ordinal name comparison,
                // so "grid" and "Grid" compare equal even if their UniqueIds differ.
                var nameComparisonResult = string.Compare(ComponentName, other.ComponentName, StringComparison.OrdinalIgnoreCase);

                if (nameComparisonResult == 0)
                {
                    return 0;
                }

                return nameComparisonResult;
            }

            if (UniqueId == other.UniqueId)
            {
                return 0;
            }

            // Only reached when both names are null or empty; an empty identity sorts after a
            // non-empty one.
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(UniqueId))
            {
                return 1;
            }

            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(other.UniqueId))
            {
                return -1;
            }

            return global::RaltaRix.Design.ComponentIdentity.Compare(UniqueId, other.UniqueId);
        }

        #endregion IComparable Members
    }
}
