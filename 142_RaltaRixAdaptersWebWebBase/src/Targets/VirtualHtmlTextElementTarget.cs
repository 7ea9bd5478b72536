using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// An element of a web page that holds text, as the TextElement control drives it.
    /// </summary>
    [ToolboxItem(false)]
    public class VirtualHtmlTextElementTarget : VirtualHtmlElementTarget, IHtmlTextElementTarget
    {
        protected static readonly object TextChanged2Event = new object();

        public override string VirtualClassName
        {
            get { return "HTMLTextElement"; }
        }

        /// <summary>
        /// Occurs when the text of the element changes.
        /// </summary>
        public virtual event EventHandler TextChanged2
        {
            add { AddEventHandler(TextChanged2Event, value); }
            remove { RemoveEventHandler(TextChanged2Event, value); }
        }
    }
}
