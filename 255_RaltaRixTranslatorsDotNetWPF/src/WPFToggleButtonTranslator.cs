/*
 * Maps WPF ToggleButton controls onto the virtual IWPFButton interface and the WPF Button adapter.
 * CheckBox and RadioButton are covered too, because they derive from ToggleButton. All other
 * behavior is inherited from the content-control translator.
 */
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.Windows.Controls.Primitives;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFToggleButtonTranslator : WPFContentControlTranslator, IWPFButton
    {
        #region Constructor
        public WPFToggleButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }
        #endregion

        #region Helper Methods

        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            // Supports gates both name methods below, so null and other types map to no interface
            // at all.
            if (o is ToggleButton) return true;
            return false;
        }
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFButton, RaltaRix.Adapters.DotNet.Interfaces";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an assembly-qualified type name; anything that is not a ToggleButton gets an
        /// empty string.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.Button, RaltaRix.Adapters.DotNet";
            }

            return string.Empty;
        }
        #endregion
    }
}
