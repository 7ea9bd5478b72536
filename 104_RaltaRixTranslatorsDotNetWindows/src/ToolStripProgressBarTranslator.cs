/*
 * Handles ToolStripProgressBar items by narrowing Supports. Every other operation, including text,
 * geometry and event forwarding, is inherited unchanged from ToolStripItemTranslator.
 */
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Wrapper for System.Windows.Forms.ToolStripProgressBar.
    /// </summary>
    public class ToolStripProgressBarTranslator : ToolStripItemTranslator
    {
        /// <summary>
        /// Default constructor for ToolStripProgressBarTranslator
        /// </summary>
        public ToolStripProgressBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Indicates whether the wrapper supports the requested object type.
        /// </summary>
        /// <param name="o">The requested object type.</param>
        /// <returns>True if the object type is supported; otherwise, false.</returns>
        public override bool Supports(object o)
        {
            // Only ToolStripProgressBar and its subclasses match, so other ToolStrip items are not
            // accepted by this translator.
            if (o == null) return false;
            if (o is System.Windows.Forms.ToolStripProgressBar) return true;
            return false;
        }

    }
}
