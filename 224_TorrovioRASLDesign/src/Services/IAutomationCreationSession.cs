namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Syntax;

using global::RaltaRix.Design;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.Services;
using global::RaltaRix.Automation.Design.ConnectionBlocks;

public interface IAutomationCreationSession {
	void Create();
	AutomationSyntax AutomationSyntax { get; }
	IAutomationDesigner Designer { get; }
	ComponentIdentity GlobalsId { get; }
	IConnectionBlock LastBlock { get; }
	IConnectionBlock LastExecutingBlock { get; }
	IConnectionBlock GetBlock(Syntax syntax);
	void AddBlock(IConnectionBlock block, Syntax syntax);
	void RemoveBlock(IConnectionBlock block);
	void AddToBlock(IConnectionBlock receivingBlock, IConnectionBlock blockToAdd);
	void SetBlockExecutionOutPort(IConnectionBlock block, IConnectionPort port);
	IConnectionPort GetBlockExecutionOutPort(IConnectionBlock block);
	IEnumerable<IConnectionBlock> GetBlocks();
	IEnumerable<Syntax> GetSyntaxList();
	void SetLastBlock(IConnectionBlock block);
	ISyntaxProcessor GetProcessor(Syntax syntax);
	void RegisterGotoLabel(string label);
	IConnectionBlock GetGotoLabelBlock(string label);
	void RegisterToDoMethod(ToDoSyntax syntax);
	IConnectionBlock GetToDoMethodBlock(string identifier);
	void RegisterCommentBlockSyntax(CommentBlockSyntax syntax, ICommentBlock block);
	ICommentBlock? GetCommentBlockFromSyntax(CommentBlockSyntax syntax);
	IEnumerable<ICommentBlock> GetAnchoredCommentBlocks();
	void QueueAnchoredCommentBlock(ICommentBlock commentBlock);
	void ClearAnchoredCommentBlocks();
	void RegisterPendingUseKey(string targetIdentifier, UseKeySyntax syntax);
	/// <summary>
	/// Pairs with RegisterPendingUseKey, which stores a use key under its target identifier for a
	/// later block to take.
	/// </summary>
	bool TryConsumePendingUseKey(string identifier, out UseKeySyntax syntax);
	bool HasPendingUseKey(string identifier);
	IConnectionBlock? LastUseKeyBlock { get; set; }
}
