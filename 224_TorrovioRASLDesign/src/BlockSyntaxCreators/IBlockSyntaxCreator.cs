/*
 * Contract for turning a connection block into syntax added to a body, after checking support.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;


public interface IBlockSyntaxCreator
{
	bool HandlesBlock( IConnectionBlock block );

	void CreateBlockSyntax( IConnectionBlock block, IAutomationLink incomingLink, BodySyntax bodySyntax );
}
