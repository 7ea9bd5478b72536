/*
 * Maps a Windows Forms GroupBox onto the IVirtualGroupBox interface and adds no members beyond the
 * type checks, so all control behaviour and event wiring come from BaseControlTranslator. Supports
 * decides which objects qualify, and both type-name methods defer to it, returning empty strings
 * for anything else.
 */
using Torrovio.Remoting;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;


namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Translator for the Windows Forms Group Box control.
    /// </summary>
    public class GroupBoxTranslator : BaseControlTranslator
        , IVirtualGroupBox
    {
        public GroupBoxTranslator (
            CVirtualBroker virtualBroker,
            IInvokeManagementService invokeManagementService
        )
        : base (virtualBroker, invokeManagementService)
        {
        }

        #region ITranslator overrides

        /// <summary>
        /// The type test also accepts classes derived from GroupBox, and null is rejected.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is GroupBox)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The name is assembly-qualified: the type name, a comma, then the assembly name.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // IVirtualGroupBox corresponds with RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGroupBox
                return "RaltaRix.Virtual.Interfaces.IVirtualGroupBox,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGroupBox corresponds with IVirtualGroupBox
                return @"RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGroupBox, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;

        }

        #endregion // ITranslator overrides

    }
}
