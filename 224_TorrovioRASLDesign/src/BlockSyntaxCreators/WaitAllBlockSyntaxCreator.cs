/*
 * Provides a WaitAllSyntax for WaitAll controls; all other handling is inherited from
 * BaseWaitBlockSyntaxCreator.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using RaltaRix;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Controls.Threading;
using Torrovio.RASL.Syntax;


[Service( typeof( IWaitAllBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class WaitAllBlockSyntaxCreator : BaseWaitBlockSyntaxCreator<WaitAll>, IWaitAllBlockSyntaxCreator
{
	protected override BaseWaitSyntax CreateSyntax()
	{
		return new WaitAllSyntax();
	}
}
