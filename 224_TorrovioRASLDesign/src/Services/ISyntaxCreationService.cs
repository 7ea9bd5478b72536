namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Syntax;

/// <summary>
/// Public-facing service interface for syntax creation operations.
/// Provides access to block syntax generation, port-level syntax creation, and tool method declaration syntax.
/// </summary>
public interface ISyntaxCreationService {

	/// <summary>
	/// Takes the same session type as IBlockSyntaxHelper.Initialize, the helper that the methods
	/// below hand their work to.
	/// </summary>
	void Initialize(ISyntaxCreationSession session);

	/// <summary>
	/// Gets the RASL syntax for a connection port. Resolves port metadata (component identity, member name,
	/// connection state) to produce the appropriate syntax node via the block syntax helper.
	/// </summary>
	/// <param name="port">The connection port to generate syntax for.</param>
	/// <returns>The <see cref="Syntax"/> representation of the port value.</returns>
	/// <exception cref="SyntaxCreationException">Thrown when the port's data shaper cannot be resolved.</exception>
	Syntax GetPortSyntax(IConnectionPort port);

	/// <summary>
	/// Gets the RASL assignment syntax for a connection port. Delegates to the block syntax helper
	/// to produce an assignment node targeting the port's block.
	/// </summary>
	/// <param name="port">The connection port to generate assignment syntax for.</param>
	/// <returns>The assignment <see cref="Syntax"/> node.</returns>
	/// <exception cref="SyntaxCreationException">Thrown when the port's data shaper cannot be resolved.</exception>
	Syntax GetAssignmentSyntax(IConnectionPort port);

	/// <summary>
	/// Creates a ToDo declaration syntax node from a tool method declaration block.
	/// Populates the <paramref name="block"/> with the necessary inputs and invoked block data
	/// before delegating to the block syntax helper.
	/// </summary>
	/// <param name="block">Method Block ToDo Method Declaration</param>
	/// <returns>The <see cref="ToDoSyntax"/> representing the tool method declaration.</returns>
	ToDoSyntax CreateToDoSyntax(IToDoMethodBlock block);
}
