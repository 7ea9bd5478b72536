using System.ComponentModel;

namespace RaltaRix.Adapters.OracleForms6.Controls
{
	/// <summary>
	/// A text item of an Oracle Forms 6 form.
	/// Written for OracleForms6TextBoxDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.TextBox.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class TextBox : RaltaRix.Adapters.Controls.TextBox
	{
	}
}
