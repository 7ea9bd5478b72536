namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>Marks a control of an element that belongs to a form (button, input, select, text area).</summary>
	public interface IFormControl
	{
	}
}
