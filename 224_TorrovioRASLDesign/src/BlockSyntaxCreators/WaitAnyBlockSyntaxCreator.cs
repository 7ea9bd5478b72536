/*
 * Provides a WaitAnySyntax for WaitAny controls; all other handling is inherited from
 * BaseWaitBlockSyntaxCreator.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using RaltaRix;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Controls.Threading;
using Torrovio.RASL.Syntax;


[Service( typeof( IWaitAnyBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class WaitAnyBlockSyntaxCreator : BaseWaitBlockSyntaxCreator<WaitAny>, IWaitAnyBlockSyntaxCreator
{
	protected override BaseWaitSyntax CreateSyntax()
	{
		return new WaitAnySyntax();
	}
}
