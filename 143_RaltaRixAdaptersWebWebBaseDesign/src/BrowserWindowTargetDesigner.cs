using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	/// <summary>
	/// Designer of BrowserWindowTarget (its Designer attribute names it): the browser's top level window is a
	/// windows form target, designed and matched as a form is.
	/// </summary>
	public class BrowserWindowTargetDesigner : FormDesigner
	{
	}
}
