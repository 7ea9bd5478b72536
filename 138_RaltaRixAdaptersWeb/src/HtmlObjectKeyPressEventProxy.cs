using System.Windows.Forms;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// This class proxies events received from the HTML DOM for keyboard (Dhtml) events.
    /// </summary>
    public class HtmlObjectKeyPressEventProxy : HtmlObjectEventProxy
    {
        /// <summary>
        /// Construct a new proxy from the given HtmlObject and key.
        /// </summary>
        /// <param name="obj">The object from which this event proxy originates.</param>
        /// <param name="key">The key for this proxy.</param>
        public HtmlObjectKeyPressEventProxy(HtmlObject obj, HtmlObjectEventKey key) : base(obj, key)
        {			
        }

        /// <summary>
        /// Fire the event we are proxying for.
        /// </summary>
        /// <param name="htmlElementEventArgs"></param>
        protected override void FireEvent(HtmlElementEventArgs htmlElementEventArgs)
        {
            // Unlike the key event proxy, no Alt, Control or Shift state is added here; the key
            // press code is passed on as the character itself, so 65 arrives as 'A'.
            KeyPressEventArgs e = new KeyPressEventArgs((char)htmlElementEventArgs.KeyPressCode);

            // fire the event
            mObject.FireEvent(mKey, e);
        }
    }
}
