/*
 * Exposes a tab strip control: its tab captions, the selected tab index (readable and settable),
 * and an event raised when that index changes.
 */
namespace RaltaRix.Adapters.Targets
{
	using System;
	using System.Windows.Automation;

	/// <summary>
	/// Interface that provides programmatic access to a TabStrip framework node.
	/// </summary>
	[NormalizedEventsNameAttribute("Tab Strip")]
	public interface ITabStripTarget 
		: IControlTarget
	{
		string[] Tabs { get; }
		int SelectedIndex { get; set; }
        event EventHandler SelectedIndexChanged;
	}
}
