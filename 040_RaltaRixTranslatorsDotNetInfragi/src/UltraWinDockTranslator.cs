/*
 * Recognises controls whose runtime type derives from the docking base type named in ULTRA_WINDOCK
 * and reports the virtual panel interface and target type names used for them. Supports is the
 * single gate, and both name methods call it, returning an empty string for anything it rejects,
 * null included. Every match is traced at informational level.
 */
using System;
using System.Windows.Forms;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    public class UltraWinDockTranslator : BaseControlTranslator, IVirtualPanel
    {
        #region Constants
        private const string LOG_MESSAGE = "UltraWinDock.{0}: Failed to get {1}";
        /// <summary>
        /// The base type is matched by its full name as a string, so the check needs no
        /// compile-time reference to the assembly that defines it.
        /// </summary>
        private const string ULTRA_WINDOCK = "Infragistics.Win.UltraWinDock.DockControlBase";

        #endregion //Constants




        #region Constructor

        public UltraWinDockTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) :
            base(virtualBroker, invokeManagementService)
        {
        }

        #endregion //Constructor
        #region IControlTranslator Members

        public override bool Supports(object o)
        {
            // Null is rejected first because the GetType calls below would throw on it.
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.RALTARIX_TRANSLATOR, TraceLevel.Informational,
                    "UltraWinDockTranslator.Supports: o is null");
                return false;
            }
            Type type = o.GetType();

            if (Utilities.IsSubclassOf(o.GetType(), ULTRA_WINDOCK))
            {
                ScoutInterop.Trace(TraceSource.RALTARIX_TRANSLATOR, TraceLevel.Informational,
                    "UltraWinDockTranslator.Supports: {0} in {1}", type, type.Module.Name);

                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Each call runs Supports again, so a supported object is traced once more here.
            return Supports(o) ?
                "RaltaRix.Virtual.Interfaces.IVirtualPanel,RaltaRix.Virtual.Interfaces" :
                string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            // The name has the form "type, assembly" so that the target type can be found by name.
            return Supports(o) ?
                "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualPanel, RaltaRix.Adapters.Virtual" :
                string.Empty;
        }

        #endregion //IControlTranslator Members

    }
}
