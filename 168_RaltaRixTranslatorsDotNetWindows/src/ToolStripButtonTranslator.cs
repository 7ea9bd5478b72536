/*
 * Presents a Windows Forms ToolStripButton as a virtual button. All runtime behaviour is inherited
 * from ToolStripItemTranslator; this class only narrows Supports to ToolStripButton and supplies
 * the matching interface and target type names.
 */
using System.Windows.Forms;

using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripButtonTranslator : ToolStripItemTranslator, IVirtualButton
    {
        #region Class [Public] -- Methods

        public ToolStripButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        /// <summary>
        /// Only ToolStripButton and its subclasses pass; null gives false.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is ToolStripButton) return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualButton,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        /// <summary>
        /// Returns string.Empty for unsupported objects, in the same way as
        /// VirtualInterfaceTypeName.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        #endregion
    }
}
