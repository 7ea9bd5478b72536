/*
 * Extends the standard DesignerEventArgs with WasDirty, telling handlers whether the host had
 * unsaved changes before the event; the host itself goes to the base class.
 */
using System.ComponentModel.Design;
using System.Security.Permissions;

namespace RaltaRix.Design
{
	/// <summary>
	/// Extended version of <see cref="DesignerEventArgs"/> that provides additional state information.
	/// </summary>
	public class DesignerEventExArgs : DesignerEventArgs
	{
		/// <summary>
		/// Flag indicating whether the host was dirty.
		/// </summary>
		public bool WasDirty { get; private set; }

		/// <summary>
		/// Initalize a new instance of <see cref="DesignerEventExArgs"/>.
		/// </summary>
		/// <param name="host">The DesignerHost whose event this is.</param>
		/// <param name="wasDirty">Flag indicating whether the host was dirty before the event occurred.</param>
		public DesignerEventExArgs (IDesignerHost host, bool wasDirty) : base (host)
		{
			// WasDirty is the value the raiser supplied and is not read again from the host.
			WasDirty = wasDirty;
		}
	}
}
