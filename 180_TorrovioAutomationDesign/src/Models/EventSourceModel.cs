/*
 * Bindable item describing an event source by full name and instance identity, with flags for
 * whether it is added or is the default. It sorts default sources first, then by full name
 * ignoring case.
 */
using System;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.Models
{
    public class EventSourceModel : ModelBindableBase, IComparable<EventSourceModel>
    {
        public String FullName { get; set; }

        public global::RaltaRix.Design.ComponentIdentity InstanceUniqueId { get; set; }

        public bool IsAdded { get; set; }

        public bool IsDefault { get; set; }

        #region IComparable members

        public int CompareTo(EventSourceModel other)
        {
            // A missing name on either side makes the pair compare equal rather than throwing.
            if (other == null || FullName == null || other.FullName == null)
                return 0;

            if (!IsDefault && other.IsDefault)
                return 1;
            else if (IsDefault && !other.IsDefault)
                return -1;

            return string.Compare(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

    }
}
