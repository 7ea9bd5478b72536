/*
 * Event data naming, by unique identifier, the instance whose runtime type changed. Two instances
 * are equal when their identifiers match, whatever else differs.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Represents an event where an instance's runtime type changed.
    /// </summary>
    public class InstanceTypeChangedArgs : EventArgs
    {
        /// <summary>
        /// Gets the instance's unique identifier.
        /// </summary>
        public string InstanceUniqueId { get; }
        /// <summary>
        /// Instantiates a new <see cref="InstanceTypeChangedArgs" /> instance with the specified information.
        /// </summary>
        /// <param name="instanceUniqueId">The instance's unique identifier.</param>
        public InstanceTypeChangedArgs(string instanceUniqueId)
        {
            InstanceUniqueId = instanceUniqueId;
        }
        /// <inheritdoc cref="object.Equals(object)" />
        public override bool Equals(object obj)
        {
            InstanceTypeChangedArgs instance = obj as InstanceTypeChangedArgs;
            if (instance == null)
                return false;
            // Identifiers are compared with ordinal string equality, so two null identifiers
            // compare equal.
            return instance.InstanceUniqueId == this.InstanceUniqueId;
        }
        /// <inheritdoc cref="object.GetHashCode" />
        public override int GetHashCode()
        {
            // The hash is derived from the identifier alone, matching Equals, so equal arguments
            // hash alike.
            return InstanceUniqueId.GetHashCode();
        }
    }
}
