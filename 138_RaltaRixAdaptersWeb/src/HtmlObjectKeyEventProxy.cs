using System.Windows.Forms;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// This class proxies events received from the HTML DOM for keyboard (Dhtml) events.
    /// </summary>
    public class HtmlObjectKeyEventProxy : HtmlObjectEventProxy
    {
        /// <summary>
        /// Construct a new proxy from the given HtmlObject and key.
        /// </summary>
        /// <param name="obj">The object from which this event proxy originates.</param>
        /// <param name="key">The key for this proxy.</param>
        public HtmlObjectKeyEventProxy(HtmlObject obj, HtmlObjectEventKey key) : base(obj, key)
        {			
        }

        /// <summary>
        /// Fire the event we are proxying for.
        /// </summary>
        /// <param name="htmlElementEventArgs"></param>
        protected override void FireEvent(HtmlElementEventArgs htmlElementEventArgs)
        {
            // build up the emulated KeyCode flags value
            Keys key = (Keys)htmlElementEventArgs.KeyPressCode;

            // look for Alt key
            if (htmlElementEventArgs.Alt)
                key |= Keys.Alt;

            // look for Control key
            if (htmlElementEventArgs.Control)
                key |= Keys.Control;

            // look for Shift key
            if (htmlElementEventArgs.Shift)
                key |= Keys.Shift;

            // create the event args
            KeyEventArgs e = new KeyEventArgs(key);

            // fire the event
            mObject.FireEvent(mKey, e);
        }
    }
}
