using System.ComponentModel;

namespace RaltaRix.Adapters.Crescent.Targets
{
	/// <summary>
	/// The target of a Crescent SitxEdit window, an edit box.
	/// SitxEditDesigner takes this target and maps it to the TextBox control (so it is an ITextBoxTarget).
	/// Its name and text are those of the Windows edit box.
	/// </summary>
	[Designer("RaltaRix.Adapters.Crescent.Design.SitxEditDesigner,RaltaRix.Adapters.Crescent.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class SitxEditTarget : RaltaRix.Adapters.Windows.Targets.TextBox
	{
	}
}
