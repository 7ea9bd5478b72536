using System;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Entities implementing this interface are expected invoke the OnReplacementCreated() method of the
	/// provided target when a higher fidelity target has been created.  This feature is used by the multi-threaded
	/// UWA solution in which a target that the IE Adapter creates with the HWND of a low-integrity face plate is
	/// replaced with the HWND of a high-integrity internet-zone window resulting in a more complete set of services
	/// provided by the higher-fidelity target.
	/// </summary>
	public interface ITargetReplacer : ITarget
	{
		/// <summary>
		/// Takes the higher-fidelity target that replaces this one.
		/// </summary>
		void OnReplacementCreated (ITarget target);

        // Push this out for the IE Adapters use so that it can re-key specific targets
        // in it's tracking collection.  The meaning of this that for now the DialogWindow
        // is the only expected use.
        IntPtr ReplacementHwnd { get; }
	}
}
