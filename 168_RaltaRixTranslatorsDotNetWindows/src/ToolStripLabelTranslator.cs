using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripLabelTranslator : ToolStripItemTranslator, IVirtualLabel
    {
        #region constructor
        public ToolStripLabelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion

        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is ToolStripLabel)
            {
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualLabel,RaltaRix.Virtual.Interfaces";
            }

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualLabel, RaltaRix.Adapters.Virtual";
            }

            return string.Empty;
        }
    }
}
