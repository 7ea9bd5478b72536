namespace RaltaRix.Adapters.Web
{
	/// <summary>Marks the form element target; the adapter's event configuration names it.</summary>
	public interface IHtmlFormTarget
	{
	}

	/// <summary>Marks the frame element target; the adapter's event configuration names it.</summary>
	public interface IHtmlFrameTarget
	{
	}

	/// <summary>Raised when a page loses the focus: how long it had it, and which page it was.</summary>
	public delegate void HtmlDocumentFocusEventHandler(object sender, HtmlDocumentFocusEventHandlerArgs e);

	/// <summary>A document that tells when its page loses the focus.</summary>
	public interface IHtmlDocumentFocusHandler
	{
		event HtmlDocumentFocusEventHandler PageLostFocus;
	}
}
