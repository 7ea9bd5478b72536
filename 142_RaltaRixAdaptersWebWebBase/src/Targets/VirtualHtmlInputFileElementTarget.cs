/*
 * Input target that differs from its base only in reporting the virtual class name
 * "HTMLInputFileElement"; every property and lifecycle step is inherited.
 */
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utility;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	public class VirtualHtmlInputFileElementTarget : VirtualHtmlInputElementTarget
	{
		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLInputFileElement";}
		}

		#endregion
	}
}
