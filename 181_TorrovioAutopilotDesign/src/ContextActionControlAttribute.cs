using System;

namespace Torrovio.Autopilot.Design
{
	/// <summary>
	/// Attribute used to flag a control on the contextual action bar.
	/// The attribute instance defines the presentation type for this control.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class ContextActionControlAttribute : Attribute
	{
		/// <summary>Creates an instance of <see cref="ContextActionControlAttribute"/>.</summary>
		/// <param name="capability">The control presentation type for this type.</param>
		public ContextActionControlAttribute(ContextActionCapability capability)
		{
			// AllowMultiple is set, so a class flagged for several capabilities carries one
			// attribute per capability. Inherited is false, so each derived class must be flagged
			// itself.
			this.Capability = capability;
		}

		/// <summary>Gets the control capability for this control.</summary>
		public ContextActionCapability Capability { get; }

		/// <summary>
		/// Gets the friendly name of the capability.
		/// </summary>
		public string CapabilityName => this.Capability.ToString();
	}
}
