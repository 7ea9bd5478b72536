/*
 * Button target for a submit input; only the virtual class name "HTMLInputSubmitElement" differs
 * from its inherited button base.
 */
using Torrovio.RaltaRix;
using Torrovio.Remoting;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utility;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	public class VirtualHtmlInputSubmitElementTarget : VirtualHtmlInputButtonElementTarget
	{
		#region Constructors

		public VirtualHtmlInputSubmitElementTarget()
		{}
		
		#endregion

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLInputSubmitElement";}
		}

		#endregion
	}
}
