/*
 * Keeps the event settings of one adapter as a list of per-target-type entries, each keyed by a
 * type name, holding enabled event names and masking settings. Every public operation first finds
 * an entry through TryGetTypeConfiguration, a linear scan by exact type name. EnableEvent and
 * EnableMasking create a missing entry on demand. The two disable methods do nothing when no entry
 * exists. Clone builds a new list from each entry's own Clone but keeps the same adapter
 * reference. Equals compares entries by type name, so their order in the list doesn't matter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.ApplicationFramework;
using RaltaRix.Automation;

namespace RaltaRix.Adapters.Events
{
	/// <summary>
	/// Type names stay unique only while entries are added through EnableEvent or EnableMasking; a
	/// list assigned through TargetTypeConfigurations may hold duplicates, and every lookup then
	/// sees only the first one.
	/// </summary>
	[TypeConverter(typeof(AdapterEventsConfigurationTypeConverter))]
	public class AdapterEventsConfiguration : ICloneable
	{
		#region Fields

		/// <summary>
		/// Stays null until TargetTypeConfigurations is first read, and the setter may put null
		/// back, so code in this class reads it only through the property.
		/// </summary>
		private List<EventTargetConfiguration> mTargetTypeConfigurations;

		/// <summary>
		/// Assigned only in the constructor; Clone passes the same reference on to the copy.
		/// </summary>
		private IAdapter mAdapter;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance for the given adapter.
		/// </summary>
		/// <param name="mAdapter">The adapter the configuration belongs to.</param>
		public AdapterEventsConfiguration(IAdapter mAdapter)
		{
			this.mAdapter = mAdapter;
		}

		#endregion

		#region Properties

        /// <summary>
        /// Gets the adapter the configuration belongs to.
        /// </summary>
		public IAdapter Adapter
		{
			get
			{
				return mAdapter;
			}
		}

        /// <summary>
        /// Gets or sets the event configurations per target type.
        /// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<EventTargetConfiguration> TargetTypeConfigurations
		{
			[DebuggerStepThrough]
			get
			{
				// Covers both a fresh instance and a null assigned through the setter: the next
				// read gets a new empty list instead of null.
				if(mTargetTypeConfigurations == null)
				{
					mTargetTypeConfigurations = new List<EventTargetConfiguration>();
				}
				return mTargetTypeConfigurations;
			}

			[DebuggerStepThrough]
			set
			{
				mTargetTypeConfigurations = value;
			}
		}

		#endregion

		#region Public Methods

        /// <summary>
        /// Enables an event for a target type.
        /// </summary>
        /// <param name="typeName">The target type name.</param>
        /// <param name="eventName">The event name.</param>
		public void EnableEvent(string typeName, string eventName)
		{
			// The bool result is ignored; a null out value alone signals that no entry exists.
			TryGetTypeConfiguration(typeName, out EventTargetConfiguration targetConfiguration);

			if (targetConfiguration == null)
			{
				targetConfiguration = new EventTargetConfiguration();

				targetConfiguration.TargetTypeName = typeName;

				// New entries are appended, and the first-match lookup follows list order.
				TargetTypeConfigurations.Add(targetConfiguration);
			}

			// Keeps each name in Events at most once, so the single Remove in DisableEvent is
			// enough to turn the event off again.
			if(!targetConfiguration.Events.Contains(eventName))
			{
				targetConfiguration.Events.Add(eventName);
			}
		}

        /// <summary>
        /// Enables masking for a target type.
        /// </summary>
        /// <param name="typeName">The target type name.</param>
		public void EnableMasking(string typeName)
		{
			TryGetTypeConfiguration(typeName, out EventTargetConfiguration targetConfiguration);

			if (targetConfiguration == null)
			{
				targetConfiguration = new EventTargetConfiguration();

				targetConfiguration.TargetTypeName = typeName;

				TargetTypeConfigurations.Add(targetConfiguration);
			}

			// Only masking is switched on; the other mask fields keep their values. In this class
			// only DisableEvents, by dropping the whole entry, undoes it.
			targetConfiguration.Masking = true;
		}

        /// <summary>
        /// Disables an event for a target type.
        /// </summary>
        /// <param name="typeName">The target type name.</param>
        /// <param name="eventName">The event name.</param>
		public void DisableEvent(string typeName, string eventName)
		{
			TryGetTypeConfiguration(typeName, out EventTargetConfiguration targetConfiguration);
			// An unknown type name is a no-op, and an entry whose Events becomes empty stays in
			// the list with its masking settings.
			if(targetConfiguration != null)
			{
				targetConfiguration.Events.Remove(eventName);
			}
		}

        /// <summary>
        /// Removes the configuration of a target type.
        /// </summary>
        /// <param name="typeName">The target type name.</param>
		public void DisableEvents(string typeName)
		{
			TryGetTypeConfiguration(typeName, out EventTargetConfiguration targetConfiguration);

			if(targetConfiguration != null)
			{
				// Removes the entry as a whole, so its masking settings go along with its events.
				TargetTypeConfigurations.Remove(targetConfiguration);
			}
		}

        /// <summary>
        /// Determines whether an event is enabled for a target type.
        /// </summary>
        /// <param name="typeName">The target type name.</param>
        /// <param name="eventName">The event name.</param>
        /// <returns>True if the event is enabled.</returns>
		public bool IsEventEnabled(string typeName, string eventName)
		{
			TryGetTypeConfiguration(typeName, out EventTargetConfiguration targetConfiguration);
			// The short-circuit makes an unknown type return false rather than dereferencing null.
			return targetConfiguration != null && targetConfiguration.Events.Contains(eventName);
		}

        /// <summary>
        /// Looks up the configuration of a target type.
        /// </summary>
        /// <param name="typeName">The target type name.</param>
        /// <param name="targetConfiguration">The configuration found, or null.</param>
		/// <returns>True if a configuration was found.</returns>
		public bool TryGetTypeConfiguration(string typeName, out EventTargetConfiguration? targetConfiguration)
		{
			// String.Equals is ordinal and case-sensitive, so "Button" and "button" are different
			// entries; a null typeName matches an entry whose TargetTypeName is null.
			foreach(EventTargetConfiguration current in TargetTypeConfigurations)
			{
				if(String.Equals(typeName, current.TargetTypeName))
				{
					targetConfiguration = current;
					return true;
				}
			}

			targetConfiguration = null;
			return false;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a copy of this configuration.
		/// </summary>
		/// <returns>The copy.</returns>
		public object Clone()
		{
			var configuration = new AdapterEventsConfiguration(mAdapter);

			var configurations = new List<EventTargetConfiguration>();

			foreach(var current in TargetTypeConfigurations)
			{
				// How deep the copy goes depends on each entry's own Clone.
				var clone = current.Clone() as EventTargetConfiguration;
				configurations.Add(clone);
			}

			// Assigning through the setter replaces any list the getter may have created lazily on
			// the new instance.
			configuration.TargetTypeConfigurations = configurations;
						
			return configuration;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
            if (obj is AdapterEventsConfiguration adapterEventsConfiguration)
            {
                // With equal counts, checking only that every entry here has a counterpart there
                // is enough, provided neither list repeats a type name.
                if(TargetTypeConfigurations.Count != adapterEventsConfiguration.TargetTypeConfigurations.Count)
                {
                    return false;
                }

                foreach(var current in TargetTypeConfigurations)
                {
                    adapterEventsConfiguration.TryGetTypeConfiguration(current.TargetTypeName, 
                        out EventTargetConfiguration? targetConfiguration);

                    // Event counts are compared before membership, so {Click, Focus} against
                    // {Focus, Click} is equal while {Click} against {Click, Focus} fails here.
                    if(targetConfiguration == null || current.Events.Count != targetConfiguration.Events.Count)
                    {
                        return false;
                    }

                    // Masking settings must agree field by field, even for entries whose event
                    // sets already match.
                    if (current.MaskValue != targetConfiguration.MaskValue || 
                        current.MaskText != targetConfiguration.MaskText || 
                        current.Masking != targetConfiguration.Masking ||
                            current.MaskCharacter != targetConfiguration.MaskCharacter)
                    {
                        return false;
                    }
                    
                    foreach(var eventName in current.Events)
                    {
                        if(!targetConfiguration.Events.Contains(eventName))
                        {
                            return false;
                        }
                    }
                }

				return true;
            }
            
            // Any other kind of object falls back to object.Equals, which is reference equality.
            return base.Equals(obj);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash is taken from the list object itself, not from the entries that Equals
			// compares.
			return TargetTypeConfigurations.GetHashCode();
		}

		#endregion
	}
}
