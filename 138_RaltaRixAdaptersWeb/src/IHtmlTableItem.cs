// An element inside an HTML table, as HtmlElement and the table designer use it.
namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// An element that stands inside an HTML table (a row or a cell).
	/// </summary>
	public interface IHtmlTableItem
	{
		HtmlTableElement TableElement { get; }
	}
}
