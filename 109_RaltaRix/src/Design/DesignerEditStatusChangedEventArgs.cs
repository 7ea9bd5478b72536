/*
 * Event data reporting that an IDesignerHost changed edit status, carrying the host and its new
 * DesignerEditStatus in readonly fields set by the constructor.
 */
using System;
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about the Status of the designer.
	/// </summary>
	public class DesignerEditStatusChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The <see cref="IDesignerHost"/> whose state has changed.
		/// </summary>
		public readonly IDesignerHost Host;
		/// <summary>
		/// The <see cref="DesignerEditStatus"/> of the Host.
		/// </summary>
		public readonly DesignerEditStatus Status;

		/// <summary>
		/// Initialize a new instance of <see cref="DesignerEditStatusChangedEventArgs"/>.
		/// </summary>
		/// <param name="host">The <see cref="IDesignerHost"/> whose State has changed.</param>
		/// <param name="status">The <see cref="DesignerEditStatus"/> of the host.</param>
		public DesignerEditStatusChangedEventArgs(IDesignerHost host, DesignerEditStatus status)
		{
			// Neither argument is validated, so the fields hold exactly what the raiser passed,
			// null included.
			Host = host;
			Status = status;
		}
	}
}
