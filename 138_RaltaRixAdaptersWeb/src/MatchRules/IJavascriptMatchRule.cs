// The interface the web match rules implement and WebControlChildrenMatchRule calls,
// giving each rule as JSON for the in-page matching script.
namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// A match rule that can be written as JSON for the in-page matching script.
	/// </summary>
	public interface IJavascriptMatchRule
	{
		string ToJavascript();
	}
}
