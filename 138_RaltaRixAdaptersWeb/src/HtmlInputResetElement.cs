/*
 * Presents a reset input as a button target. Its explicit IBasicControlTarget size members forward
 * to the inherited Height and Width of the native input.
 */
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web
{
    public class HtmlInputResetElement : HtmlInputElement, IButtonTarget
    {
		#region  properties
            #region IBasicControlTarget members
                #region Size
                /// <summary>
                /// Explicit implementation, so interface callers reach the native height and width.
                /// </summary>
                int IBasicControlTarget.Height
                {
                    get { return Height; }
                    set { Height = value; }
                }
                int IBasicControlTarget.Width
                {
                    get { return Width; }
                    set { Width = value; }
                }
                #endregion Size
            #endregion IBasicControlTarget members
		#endregion
	}
}
