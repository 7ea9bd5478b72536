/*
 * Gives the IButtonTarget contract an input button element whose basic size members reuse the
 * inherited element's Height and Width.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents an Input Button element in an HTML document.
	/// </summary>
	public class HtmlInputButtonElement : HtmlInputElement, RaltaRix.Adapters.Targets.IButtonTarget
	{
        /// <summary>
        /// Explicit implementations route the interface's size members to the public Height and
        /// Width already on the element.
        /// </summary>
        int RaltaRix.Adapters.Targets.IBasicControlTarget.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        int RaltaRix.Adapters.Targets.IBasicControlTarget.Width
        {
            get { return Width; }
            set { Width = value; }
        }
    }
}
