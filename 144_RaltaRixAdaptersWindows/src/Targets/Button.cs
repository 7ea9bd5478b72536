using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// The target of a push button window (class "Button"): clicked, read and enabled through the window
	/// like any other control. The SAP target factory makes it for the buttons of SAP dialogs.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.Button))]
	public class Button : Control, IButtonTarget
	{
	}
}
