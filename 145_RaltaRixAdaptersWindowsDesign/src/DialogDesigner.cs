namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for dialogs: a dialog is a form, designed as one.
	/// </summary>
	public class DialogDesigner : FormDesigner
	{
	}
}
