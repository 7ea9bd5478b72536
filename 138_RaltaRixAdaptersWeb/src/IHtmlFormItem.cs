namespace RaltaRix.Adapters.Web
{
	/// <summary>An element that belongs to a form (input, select, button).</summary>
	public interface IHtmlFormItem
	{
		/// <summary>The form element that holds this element; null when it stands outside a form.</summary>
		HtmlFormElement FormElement { get; }
	}
}
