/*
 * Input element for file inputs, adding nothing to HtmlInputElement.
 */
namespace RaltaRix.Adapters.Web
{
    public class HtmlInputFileElement : HtmlInputElement
    {
		#region properties
        #endregion properties
	}
}
