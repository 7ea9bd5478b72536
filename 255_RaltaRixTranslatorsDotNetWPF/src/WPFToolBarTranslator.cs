using System;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.Windows.Controls;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFToolBarTranslator : WPFFrameworkElementTranslator, IWPFToolBar
    {
        #region Constructor
        public WPFToolBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }
        #endregion

        #region Helper Methods
        public override Boolean Supports(Object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is ToolBar) return true;
            return false;
        }

        public override String VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFToolBar, RaltaRix.Adapters.DotNet.Interfaces";
            }

            return string.Empty;
        }

        public override String TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.ToolBar, RaltaRix.Adapters.DotNet";
            }

            return string.Empty;
        }
        #endregion
    }
}
