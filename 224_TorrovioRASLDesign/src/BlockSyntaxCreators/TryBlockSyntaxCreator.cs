/*
 * For TryHost blocks, adds a try keyword statement ended by a semicolon to the body and returns
 * it. No fitting, port or link of the block is read, so the emitted statement is the same for
 * every such block.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;


[Service( typeof( ITryBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class TryBlockSyntaxCreator : BaseBlockSyntaxCreator<TryHost>, ITryBlockSyntaxCreator
{
	protected internal override Syntax InternalCreateBlockSyntax( IConnectionBlock block, BodySyntax bodySyntax )
	{
		TryKeywordSyntax lTrySyntax = new TryKeywordSyntax();
		bodySyntax.Add( lTrySyntax, 1, true );
		bodySyntax.AddAfter( lTrySyntax, new SemiColonToken() );
		return lTrySyntax;
	}
}
