/*
 * Translates WPF TabItem elements for the virtual broker. Each ObjectUri is resolved to the live
 * TabItem through GetUIElement, and anything not handled here goes to the framework-element base.
 * A string Header becomes the name, an unselected tab reports itself hidden, and the screen
 * rectangle comes from the enclosing TabControl.
 */
using System;
using System.Drawing;
using System.Windows.Controls;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.WPF.Utilities;


namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFTabItemTranslator : WPFFrameworkElementTranslator
    {
        public WPFTabItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        public override Boolean Supports(Object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is TabItem)
            {
                return true;
            }

            return false;
        }

        public override String GetName(ref ObjectUri o)
        {
            var element = GetUIElement<TabItem>(o);
            if (element == null)
                throw new ArgumentNullException(nameof(o));

            // Headers that hold anything other than a plain string fall through to the base
            // naming.
            if (element.Header is string)
                return element.Header as string;

            return base.GetName(ref o);
        }

        public override Boolean GetVisible(ref ObjectUri o)
        {
            var item = GetUIElement<TabItem>(o);
            if (item == null)
                return base.GetVisible(ref o);

            // WPF shows only the selected tab's content, so any other tab counts as hidden without
            // consulting the base.
            if (!item.IsSelected)
                return false;

            return base.GetVisible(ref o);
        }

        public override Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            var item = GetUIElement<TabItem>(o);
            if (item == null)
                throw new ArgumentNullException(nameof(o));

            // The rectangle reported is the whole TabControl's, not the header's. The control's
            // broker id is wrapped in a fresh ObjectUri and passed to the base.
            var control = TreeHelper.FindAncestor<TabControl>(item);
            if (control != null)
            {
                ObjectUri controlUri = new ObjectUri(Broker.GetObjectId(control));
                return base.GetScreenRectangle(ref controlUri);
            }
            else
            {
                // When no TabControl sits above the item, an empty rectangle with all values zero
                // is returned.
                return new Rectangle();
            }
        }
    }
}
