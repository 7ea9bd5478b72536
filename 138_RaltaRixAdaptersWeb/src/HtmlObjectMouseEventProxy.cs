using System.Windows.Forms;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// This class proxies events received from the HTML DOM for mouse events.
	/// </summary>
	public class HtmlObjectMouseEventProxy : HtmlObjectEventProxy
	{
		/// <summary>
		/// Construct a new proxy from the given HtmlObject and key.
		/// </summary>
		/// <param name="obj">The object from which this event proxy originates.</param>
		/// <param name="key">The key for this proxy.</param>
		public HtmlObjectMouseEventProxy(HtmlObject obj, HtmlObjectEventKey key) : base(obj, key)
        {
        }

        /// <summary>
        /// Fire the event we are proxying for.
        /// </summary>
        /// <param name="htmlElementEventArgs"></param>
        protected override void FireEvent(HtmlElementEventArgs htmlElementEventArgs)
        {
            // create the event args
            MouseEventArgs e = new MouseEventArgs(htmlElementEventArgs.MouseButtonsPressed, 1,
                            htmlElementEventArgs.OffsetMousePosition.X, htmlElementEventArgs.OffsetMousePosition.Y, htmlElementEventArgs.MouseWheelDelta);

            // fire the event
            mObject.FireEvent(mKey, e);
        }
	}
}
