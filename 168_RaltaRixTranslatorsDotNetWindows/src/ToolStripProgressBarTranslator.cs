using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripProgressBarTranslator : ToolStripItemTranslator
    {        
        #region constructor
        public ToolStripProgressBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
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

            if (o is ToolStripProgressBar)
            {
                return true;
            }

            return false;
        }
    }
}
