using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.MatchRules;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for HtmlTableRowElementDesigner.
	/// </summary>
	public class HtmlTableRowElementDesigner : HtmlElementDesigner
	{
	}
}
