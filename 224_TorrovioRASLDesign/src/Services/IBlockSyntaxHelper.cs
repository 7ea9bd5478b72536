/*
 * Writes RASL syntax for design blocks into a BodySyntax during a syntax creation session. It
 * covers decisions, child paths behind an out port, block output, pushed data, type proxies and
 * comment blocks. It also answers lookups for fittings and for port or assignment syntax.
 * Initialize supplies the session these methods share.
 */
namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;

using Torrovio.RASL.Design.BlockSyntaxCreators;
using Torrovio.RASL.Syntax;

public interface IBlockSyntaxHelper {

	void Initialize(ISyntaxCreationSession session);

	void CreateDecisionSyntax(IConnectionBlock block, BodySyntax bodySyntax);

	void CreateChildSyntax(IConnectionPort outPort, BodySyntax bodySyntax);

	void CreateBlockOutputSyntax(IConnectionBlock block, IBlockSyntaxCreator syntaxCreator, BodySyntax bodySyntax);

	void CreatePushedDataSyntax(IConnectionBlock block, BodySyntax bodySyntax);

	void CreatePushedDataSyntax(IConnectionPort port, BodySyntax bodySyntax);

	void CreateTypeProxySyntax(IConnectionBlock block, BodySyntax bodySyntax);

	/// <summary>
	/// Lets callers decide whether the pushed-data overloads apply to a given port.
	/// </summary>
	bool IsDataPushedFromPort(IConnectionPort port);

	IFittingBlock GetFitting(IConnectionBlock block, string actualText);

	Syntax GetPortSyntax(IConnectionPort port);

	Syntax GetAssignmentSyntax(IConnectionPort port);

	/// <summary>
	/// Creates ToDo declaration syntax to be added to the beginning of the automation. 
	/// </summary>
	/// <param name="block">Method Block ToDo Method Declaration</param>
	ToDoSyntax CreateToDoSyntax(IToDoMethodBlock block);

	/// <summary>
	/// Converts a CommentBlock (design) into CommentBlockSyntax and wraps the Connection
	/// Block Syntax in AnchoredBlockMarkerSyntax. This method should only be called in
	/// situations where the CommentBlock is linked to the Connection Block.
	/// </summary>
	CommentBlockSyntax CreateAnchoredCommentBlockSyntax(ICommentBlock commentBlock, Syntax connectionBlockSyntax);

	/// <summary>
	/// Counterpart to the anchored form, for a comment block with no linked connection block; it
	/// writes into the body instead of returning syntax.
	/// </summary>
	void CreateFreeFloatingCommentBlockSyntax(ICommentBlock commentBlock, BodySyntax bodySyntax);
}
