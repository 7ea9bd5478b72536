using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// Base of the tools of the automation designer that place a block (try, catch) on the view.
	/// The view leaves the mouse-up to such a tool.
	/// </summary>
	public abstract class AutomationTool : GoTool
	{
		protected AutomationTool(GoView view) : base(view)
		{
		}

		/// <summary>
		/// Gets the automation designer the tool works on.
		/// </summary>
		public AutomationDesignerControl AutomationView
		{
			get { return View as AutomationDesignerControl; }
		}

		public override void Stop()
		{
			View.Cursor = View.DefaultCursor;
		}
	}
}
