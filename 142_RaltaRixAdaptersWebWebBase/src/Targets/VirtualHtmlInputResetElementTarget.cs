/*
 * Button target for a reset input; only the virtual class name "HTMLInputResetElement" differs
 * from the inherited button behavior.
 */
using Torrovio.RaltaRix;
using Torrovio.Remoting;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utility;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	public class VirtualHtmlInputResetElementTarget : VirtualHtmlInputButtonElementTarget
	{
		#region Constructors

		public VirtualHtmlInputResetElementTarget()
		{}

		#endregion

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLInputResetElement";}
		}

		#endregion
	}
}
