namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Handles an event an HTML element raises (clicked, focus got or lost, a property changed, a form submitted).
	/// </summary>
	public delegate void HtmlElementEventHandler(object sender, HtmlElementEventArgs args);
}
