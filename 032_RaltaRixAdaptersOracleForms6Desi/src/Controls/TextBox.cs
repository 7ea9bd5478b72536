using System.ComponentModel;

namespace RaltaRix.Adapters.OracleForms6.Controls
{
	/// <summary>
	/// A text item of an Oracle Forms 6 form.
	/// OracleForms6TextBoxDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.TextBox.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class TextBox : RaltaRix.Adapters.Controls.TextBox
	{
	}
}
