namespace RaltaRix.Adapters.DotNet.WindowsForms.Design
{
	using RaltaRix.Adapters.Virtual.Design;

	/// <summary>
	/// Designer for Windows Forms <see cref="RaltaRix.Adapters.DotNet.WindowsForms.MenuStrip"/> targets: a menu bar
	/// whose items are added from the menu item editor, as for any virtual menu bar.
	/// </summary>
	public class MenuStripDesigner : VirtualMenuBarDesigner
	{
	}
}
