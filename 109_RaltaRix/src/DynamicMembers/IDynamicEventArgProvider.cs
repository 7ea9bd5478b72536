/*
 * Describes, reads and writes extra properties on event arguments, keyed by event name and
 * property name. The EventArgs instance is passed into both the getter and the setter.
 * SupportsEventArgProperty answers for a single pair of names.
 */
using System;
using System.Collections.Generic;
using VeracodeAttributes;

namespace RaltaRix.DynamicMembers
{
    #region IDynamicEventArgProvider

    public interface IDynamicEventArgProvider
    {
        IEnumerable<DynamicPropertyInfo> GetEventArgPropertyInfos(string eventName);
        bool SupportsEventArgProperty(string eventName, string propertyName);
        object GetEventArgPropertyValue(string eventName, string propertyName, EventArgs eventArgs);
        void SetEventArgPropertyValue(string eventName, string propertyName, object newValue, EventArgs eventArgs);
    }

    #endregion
}
