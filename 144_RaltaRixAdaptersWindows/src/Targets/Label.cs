using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// The target of a static text window: the label match rules look for it next to the control they match.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.Label))]
	public class Label : Control, ILabelTarget
	{
	}
}
