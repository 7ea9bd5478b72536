/*
 * Creates a WhileLoopSyntax around the body for WhileLoop controls; the inputs parameter list is
 * ignored, and branching is handled by the base class.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using RaltaRix;
using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;


[Service( typeof( IWhileLoopBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class WhileLoopBlockSyntaxCreator : BranchingBlockSyntaxCreator<Controls.WhileLoop>, IWhileLoopBlockSyntaxCreator
{
	protected override BaseBranchingSyntax CreateBranchingSyntax( ParameterListSyntax inputs, BodySyntax body )
	{
		return new WhileLoopSyntax( body );
	}
}
