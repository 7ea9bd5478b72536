using System.ComponentModel;
using System.Drawing;

namespace RaltaRix.Adapters.Uniface
{
	/// <summary>
	/// The control a Uniface edit widget is linked to: a text box.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.TextBox)), DesignerCategory("Code"), ToolboxItem(false)]
	public class EditWidgetControl : RaltaRix.Adapters.Controls.TextBox
	{
	}
}
