/*
 * Handles WaitAny syntax entirely through BaseWaitSyntaxProcessor. The only thing it supplies is
 * the WaitAny control type as the connectable host type.
 */
using RaltaRix.Automation.Design;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
	[Torrovio.RaltaRix.Service(typeof(IWaitAnySyntaxProcessor), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio)]
	public class WaitAnySyntaxProcessor : BaseWaitSyntaxProcessor<Torrovio.RASL.Syntax.WaitAnySyntax>, IWaitAnySyntaxProcessor
	{
		#region Constructors
		public WaitAnySyntaxProcessor( global::RaltaRix.Reflection.IMemberService memberService )
			: base( memberService )
		{
		}
		#endregion
		#region Properties
		protected override System.Type ConnectableHostType => typeof(global::RaltaRix.Controls.Threading.WaitAny);
		#endregion
	}
}
