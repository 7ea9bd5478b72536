using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripSplitButtonTranslator : ToolStripDropDownItemTranslator, IVirtualMenuBar
    {        
        #region constructor
        public ToolStripSplitButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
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

            if (o is ToolStripSplitButton)
            {
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualMenuBar,RaltaRix.Virtual.Interfaces";
            }

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar, RaltaRix.Adapters.Virtual";
            }

            return string.Empty;
        }
    }
}
