using Torrovio.Core.UI.Controls;

namespace Torrovio.ProjectOverview.UI.Windows
{
	/// <summary>
	/// The overview of an automation, opened by <see cref="Services.AutomationOverviewBridge"/>.
	/// </summary>
	public partial class AutomationOverviewWindow : TorrovioWindow
	{
		public AutomationOverviewWindow()
		{
			InitializeComponent();
		}
	}
}
