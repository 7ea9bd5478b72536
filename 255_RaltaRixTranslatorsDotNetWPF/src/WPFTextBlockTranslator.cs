/*
 * Exposes WPF TextBlock elements to the virtual layer as the IWPFLabel interface, backed by the
 * WPF Label adapter. Text is rebuilt from the block's inlines. A click goes to the first top-level
 * Hyperlink when one exists, and otherwise to the base click.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFTextBlockTranslator : WPFFrameworkElementTranslator, IWPFLabel
    {
        public WPFTextBlockTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is TextBlock) return true;
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // This is the assembly-qualified name of the virtual interface; any object that is
                // not a TextBlock gets an empty string instead.
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFLabel, RaltaRix.Adapters.DotNet.Interfaces";
            }

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.Label, RaltaRix.Adapters.DotNet";
            }

            return string.Empty;
        }

        /// <summary>
        /// Joins the top-level inlines in order. A Run adds its Text, and any Span (Bold, Italic
        /// and Hyperlink derive from it) adds the text of its whole content range; other inlines,
        /// such as LineBreak, add nothing. For a Run "Hello " followed by a Bold "world", the
        /// result is "Hello world".
        /// </summary>
        public override string GetText(ref ObjectUri o)
        {
            var tb = this.GetUIElement<TextBlock>(o);
            if (tb == null)
                throw new ArgumentNullException("o");
            string text = string.Empty;
            for (int i = 0; i < tb.Inlines.Count; i++)
            {
                Inline inline = tb.Inlines.ElementAt(i);
                Run r = inline as Run;
                if (r != null)
                {
                    text += r.Text;
                }
                else if (inline is Span)
                {
                    text += new TextRange(inline.ContentStart, inline.ContentEnd).Text;
                }
            }
            return text;
        }

        public override void PerformClick(ref ObjectUri o)
        {
            var tb = this.GetUIElement<TextBlock>(o);
            if (tb == null)
                throw new ArgumentNullException("o");

            // Only direct inlines are checked and the first Hyperlink wins, so a hyperlink nested
            // inside another Span is not found here.
            foreach (Inline inline in tb.Inlines)
            {
                Hyperlink link = inline as Hyperlink;
                if (link != null)
                {
                    link.DoClick();
                    return;
                }
            }

            base.PerformClick(ref o);
        }

        #region Event Handling

        public override void SubscribeToEvents(object o)
        {
            // No handlers of its own are attached, and the TextBlock type check runs after the
            // base subscription.
            base.SubscribeToEvents(o);

            var textBlock = o as TextBlock;
            if (textBlock == null)
                throw new ArgumentNullException("o");
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            var textBlock = o as TextBlock;
            if (textBlock == null)
                throw new ArgumentNullException("o");
        }
        #endregion

    }
}
