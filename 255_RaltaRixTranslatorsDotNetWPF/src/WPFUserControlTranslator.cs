using System;
using System.Windows.Controls;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WPF
{
    /// <summary>
    /// Provides the translator for WPF user controls, which are read as the visuals that hold their children.
    /// </summary>
    public class WPFUserControlTranslator : WPFFrameworkElementTranslator
    {
        public WPFUserControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        public override Boolean Supports(Object o)
        {
            return o is UserControl;
        }
    }
}
