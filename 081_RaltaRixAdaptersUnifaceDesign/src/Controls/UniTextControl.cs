using System.ComponentModel;
using System.Drawing;

namespace RaltaRix.Adapters.Uniface
{
	/// <summary>
	/// The control a Uniface text field (UniText) is linked to: a text box.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.TextBox)), DesignerCategory("Code"), ToolboxItem(false)]
	public class UniTextControl : RaltaRix.Adapters.Controls.TextBox
	{
	}
}
