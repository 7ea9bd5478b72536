using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Target for the Shell DocObject View window.
	/// </summary>
	public class ShellDocObjectView : Control
	{
		private IControl mLastAttachedControl;

		/// <summary>
		/// Attaches the specified control to the ShellDocObjectView
		/// </summary>
		/// <param name="control">Control</param>
		public override void Attach(IControl control)
		{
			base.Attach(control);
			mLastAttachedControl = control;
		}

		/// <summary>
		/// Rematches children when disposing.
		/// </summary>
		/// <param name="disposing">Disposing.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed && !((IAdapter)Adapter).IsStopping && mLastAttachedControl != null && !mLastAttachedControl.IsCreated)
			{
				IControl parent = mLastAttachedControl.Parent;
				if (parent.IsCreated)
					MatchingService.RematchChildren(parent, false, false);
			}
			base.Dispose(disposing);
		}
	}
}
