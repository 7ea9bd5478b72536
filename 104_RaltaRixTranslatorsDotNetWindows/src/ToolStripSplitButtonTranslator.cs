/*
 * Maps ToolStripSplitButton items onto the virtual menu bar interface. Supports narrows the
 * drop-down item translator to split buttons. The two name methods return the IVirtualMenuBar
 * interface and adapter names for supported objects and an empty string otherwise. Text, geometry
 * and event behaviour come from the base translators.
 */
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Wrapper for System.Windows.Forms.ToolStripSplitButton.
    /// </summary>
    public class ToolStripSplitButtonTranslator : ToolStripDropDownItemTranslator, IVirtualMenuBar
    {
        /// <summary>
        /// Default constructor for ToolStripSplitButtonTranslator
        /// </summary>
        public ToolStripSplitButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Indicates whether the wrapper supports the requested object type.
        /// </summary>
        /// <param name="o">The requested object type.</param>
        /// <returns>True if the object type is supported; otherwise, false.</returns>
        public override bool Supports(object o)
        {
            // Only ToolStripSplitButton and its subclasses match; other drop-down items, such as
            // menu items, are not accepted by this translator.
            if (o == null) return false;
            if (o is System.Windows.Forms.ToolStripSplitButton) return true;
            return false;
        }

        /// <summary>
        /// Gets the Virtual interface type name (only Assembly qualified name is necessary - you can truncate the .Virtual.dll part of the type name if necessary).
        /// </summary>
        /// <param name="o">The real underlying object.</param>
        /// <returns>The AQN.</returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            // The split button is exposed as a menu bar, not as a button. This interface name and
            // the adapter name below go together.
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualMenuBar,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        /// <summary>
        /// Gets the Virtual interface adapter type name, which corresponds to the Virtual Interface adapter which
        /// implements the aforementioned interface.
        /// </summary>
        /// <param name="o">The real underlying object.</param>
        /// <returns>The AQN of the adapter implementation.</returns>
        public override string TargetTypeName(object o)
        {
            // Returns the menu bar adapter's assembly-qualified name only when Supports passes;
            // null or unsupported objects give an empty string.
            if (Supports(o))
                return @"RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        public virtual void PerformClick(ref ObjectUri o, string path)
        {
            throw new System.NotImplementedException();
        }
    }
}
