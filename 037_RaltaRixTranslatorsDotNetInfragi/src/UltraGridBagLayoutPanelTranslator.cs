/*
 * Recognises grid-bag layout panel controls by type name and pairs them with the virtual panel
 * interface and target. Only identification happens here; panel behaviour comes from the base
 * control translator. The two type-name methods reuse Supports, so objects that fail the check get
 * an empty string.
 */
namespace RaltaRix.Translators.DotNet.Infragistics {
    using RaltaRix.Translators.DotNet.Virtual;
    using RaltaRix.Translators.DotNet.WindowsForms;
    using RaltaRix.Virtual.Interfaces;
    using Torrovio.Interop;
    using Torrovio.Remoting;
    using global::Translators.DotNet.Common;

    /// <summary>
    /// Adds no operations of its own, so whatever IVirtualPanel requires is supplied by
    /// BaseControlTranslator.
    /// </summary>
    public class UltraGridBagLayoutPanelTranslator : BaseControlTranslator, IVirtualPanel {
        public UltraGridBagLayoutPanelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) {}

        /// <summary>
        /// Traces go to TraceSource.Unknown at Debug level, unlike the other translators' Framework
        /// and Verbose traces. A null object returns false.
        /// </summary>
        public override bool Supports(object o) {
            if (o == null) {
                ScoutInterop.Trace(
                    TraceSource.Unknown,
                    TraceLevel.Debug,
                    "UltraGridBagLayoutPanelTranslator.Supports: o is null");

                return false;
            }

            var type = o.GetType();
            // The panel's type name is written inline, not held in a constant, and is matched
            // through Utilities.IsSubclassOf against the runtime type.
            if (Utilities.IsSubclassOf(o.GetType(), "Infragistics.Win.Misc.UltraGridBagLayoutPanel")) {
                ScoutInterop.Trace(TraceSource.Unknown,
                        TraceLevel.Debug,
                        "UltraGridBagLayoutPanelTranslator.Supports: {0} in {1}",
                        type, type.Module.Name);

                return true;
            }
            return false;
        }

        // The type name of the virtual interface implemented by this translator:
        public override string VirtualInterfaceTypeName(object o) {
            // An empty string tells the caller there is no virtual mapping for an object that
            // Supports rejects.
            return (Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualPanel,RaltaRix.Virtual.Interfaces" : string.Empty);
        }

        // The type name of the virtual target implementing the virtual interface:
        public override string TargetTypeName(object o) {
            return (Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualPanel, RaltaRix.Adapters.Virtual" : string.Empty);
        }
    }
}
