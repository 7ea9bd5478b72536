/*
 * Presents a Windows Forms MenuStrip as an IVirtualMenuBar and inherits the operations of
 * ToolStripTranslator, which fit because MenuStrip derives from ToolStrip. The overrides here only
 * narrow Supports to MenuStrip and name the virtual contract and target type for it.
 */
namespace RaltaRix.Translators.DotNet.WindowsForms 
{
	using System;
	using System.Windows.Forms;

	using Torrovio.Remoting;
	using Torrovio.Interop;
	using RaltaRix.Virtual.Interfaces;
	using RaltaRix.Translators.DotNet.Virtual;

    public class MenuStripTranslator : ToolStripTranslator, IVirtualMenuBar
	{
        #region operations

        public MenuStripTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {}

        /// <summary>
        /// The `is MenuStrip` test leaves ordinary ToolStrips unsupported here. MenuStrip
        /// subclasses are accepted.
        /// </summary>
        public override Boolean Supports(Object o)
        {
			if (o == null)
				return false;

			if (o is MenuStrip)
				return true;

			return false;
		}
        
        /// <summary>
        /// Both type names come back empty for objects Supports rejects, including plain
        /// ToolStrips.
        /// </summary>
        public override String VirtualInterfaceTypeName(Object o)
        {
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualMenuBar,RaltaRix.Virtual.Interfaces";			

			return String.Empty;
		}

		public override String TargetTypeName(Object o)
		{
			if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WindowsForms.MenuStrip, RaltaRix.Adapters.DotNet";

			return String.Empty;
		}
         #endregion
	}
}
