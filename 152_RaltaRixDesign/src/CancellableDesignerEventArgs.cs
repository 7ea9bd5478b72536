using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
	/// <summary>
	/// A DesignerEventArgs that supports cancellation.
	/// </summary>
	public class CancellableDesignerEventArgs : DesignerEventArgs
	{
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Alwyas passed")]
		public CancellableDesignerEventArgs(IDesignerHost host) : base(host)
		{ }

		/// <summary>
		/// Presets Cancel. Because the property is writable, handlers can still set or clear it
		/// afterwards.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Alwyas passed")]
		public CancellableDesignerEventArgs(IDesignerHost host, bool cancel) : this(host)
		{
			Cancel = cancel;
		}

		/// <summary>
		/// Allows implementors to cancel the designer remove operation.
		/// </summary>
		public bool Cancel { get; set; }
	}
}
