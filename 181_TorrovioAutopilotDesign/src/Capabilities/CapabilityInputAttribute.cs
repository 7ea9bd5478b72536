/*
 * Marker attribute with no data that may be applied only to properties, flagging a capability's
 * input properties.
 */
using Torrovio.RaltaRix;
using System;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Indicates a capability input property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CapabilityInputAttribute : Attribute
    {
        #region Constructors

        public CapabilityInputAttribute()
        {
        }
        #endregion
    }
}
