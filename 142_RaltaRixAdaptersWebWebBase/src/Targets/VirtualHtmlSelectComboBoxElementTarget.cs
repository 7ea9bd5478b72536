/*
 * Select target for a combo-box style select; it only changes the virtual class name to
 * "HTMLSelectComboBoxElement" and inherits everything else.
 */
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using Torrovio.Interop;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	public class VirtualHtmlSelectComboBoxElementTarget : VirtualHtmlSelectElementTarget
	{
		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLSelectComboBoxElement";}
		}

		#endregion
	}
}
