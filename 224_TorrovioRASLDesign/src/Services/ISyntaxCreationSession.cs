namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Design;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;

using Torrovio.RASL.Syntax;
using Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ISyntaxCreationSession {

	AutomationSyntax AutomationSyntax { get; }
	ComponentIdentity AutomationId { get; }

	IDesignAutomationDocument Document { get; }
	IConnectionBlock? LastBlockProcessed { get; set; }

	AutomationSyntax CreateSyntax(IDesignAutomationDocument document);

	IBlockSyntaxCreator GetSyntaxCreator(IConnectionBlock block);

	void AddSyntax(IConnectionBlock block, Syntax syntax);

	/// <summary>
	/// Returns single Syntax output of block if available
	/// </summary>
	/// <exception cref="SyntaxCreationException">If Block has multiple Syntax Outputs</exception>
	Syntax GetSyntax(IConnectionBlock block);

	/// <summary>
	/// Unlike GetSyntax, this allows many outputs per block; passing throwIfNotFound as false lets
	/// a caller probe a block that has no syntax yet.
	/// </summary>
	IEnumerable<Syntax> GetSyntaxList(IConnectionBlock block, bool throwIfNotFound = true);

	IEnumerable<ToDoSyntax> GetCreatedToDoDeclarations();

	void AddToDoDeclaration(ToDoSyntax syntax);

	string GetGoToLabelLabel();
}
