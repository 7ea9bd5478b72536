/*
 * Maps a Windows Forms Label onto the IVirtualLabel interface and adds nothing beyond the type
 * checks, so behaviour and event wiring come from BaseControlTranslator. Supports gates both
 * type-name methods, and LinkLabelTranslator derives from this class to reuse it.
 */
using Torrovio.Remoting;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Translator for the Windows Forms Label control.
    /// </summary>
    public class LabelTranslator : BaseControlTranslator, IVirtualLabel
    {
        #region constructor
        public LabelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base (virtualBroker, invokeManagementService)
        {
        }
        #endregion //constructor

        #region ITranslator overrides

        /// <summary>
        /// LinkLabel derives from Label, so this also returns true for link labels;
        /// LinkLabelTranslator overrides it with a narrower test.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is Label)
            {
                return true;
            }
            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // IVirtualLabel corresponds with RaltaRix.Adapters.Virtual.VirtualTargets.VirtualLabel
                return "RaltaRix.Virtual.Interfaces.IVirtualLabel,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        /// <summary>
        /// An empty string, not null, signals an unsupported object.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // RaltaRix.Adapters.Virtual.VirtualTargets.VirtualLabel corresponds with IVirtualLabel
                return @"RaltaRix.Adapters.Virtual.VirtualTargets.VirtualLabel, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;

        }

        #endregion // ITranslator overrides

    }
}
