/*
 * Lets the broker recognise a Windows Forms GroupBox and name its virtual interface and target
 * type. It adds no members of its own, so all other behaviour is inherited from
 * BaseControlTranslator.
 */
using System.Windows.Forms;

using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms {
	public class GroupBoxTranslator : BaseControlTranslator, IVirtualGroupBox {
		public GroupBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

		public override bool Supports(object o) {
			if (o == null) return false;

			if (o is GroupBox) return true;      

			return false;
		}

		/// <summary>
		/// Both names are returned only when Supports accepts the object; otherwise the result is
		/// an empty string.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o) { if (Supports(o)) return "RaltaRix.Virtual.Interfaces.IVirtualGroupBox,RaltaRix.Virtual.Interfaces";
		return string.Empty; }

		public override string TargetTypeName(object o) {
			if (Supports(o)) return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGroupBox, RaltaRix.Adapters.Virtual";
			return string.Empty;
		}	
	}
}
