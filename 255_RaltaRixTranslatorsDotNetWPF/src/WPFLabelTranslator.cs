/*
 * Maps a WPF Label to the virtual label interfaces. It reports the adapter and interface type
 * names for Label instances and reads the label's Content as text.
 */
using System;
using System.Windows.Controls;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFLabelTranslator : WPFFrameworkElementTranslator, IWPFLabel, IVirtualLabel
    {
        public WPFLabelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        public override Boolean Supports(Object o)
        {
            if (o == null) return false;

            if (o is Label) return true;

            return false;
        }

        public override String VirtualInterfaceTypeName(Object o)
        {
            // The assembly-qualified interface name is returned only for objects this translator
            // supports; anything else gets an empty string, and TargetTypeName below follows the
            // same rule.
            if (this.Supports(o)) return (@"RaltaRix.Adapters.DotNet.Interfaces.IWPFLabel, RaltaRix.Adapters.DotNet.Interfaces");
            return String.Empty;
        }

        public override String TargetTypeName(Object o)
        {
            if (this.Supports(o)) return (@"RaltaRix.Adapters.DotNet.WPF.Label, RaltaRix.Adapters.DotNet");
            return String.Empty;
        }

        public override String GetText(ref ObjectUri o)
        {
            Label label = this.GetUIElement<Label>(o);
            if (label == null) throw (new ArgumentNullException("o"));
            // Content is converted with ToString, so string content comes back unchanged and other
            // content gives whatever that object's ToString produces; null content gives an empty
            // string.
            if (label.Content != null)
            {
                return (label.Content.ToString());
            }

            return (String.Empty);
        }

        public override String GetTextBuffer(ref ObjectUri o, Int32 bufferSize)
        {
            String text = this.GetText(ref o);
            // Truncates to at most bufferSize characters. For example, "Hello world" with
            // bufferSize 5 returns "Hello", while a bufferSize of 20 returns the whole text.
            if (text.Length > bufferSize)
            {
                return (text.Substring(0, bufferSize));
            }
            return (text);
        }
    }
}
