/*
 * Provides shared processing steps for syntax processors within one creation session bound by
 * Initialize. These steps turn child syntax into blocks, wire assigned data onto blocks or ports,
 * and apply initializers and property assignments to components.
 */
namespace Torrovio.RASL.Design.SyntaxProcessors;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;

using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

using System.ComponentModel;

public interface ISyntaxProcessorHelper {
	void Initialize(IAutomationCreationSession session);

	IConnectionBlock ProcessChildSyntax(Syntax syntax);

	/// <summary>
	/// connectLiterals defaults to true, and the returned block may be null; the port variant below
	/// also returns a nullable block.
	/// </summary>
	IConnectionBlock? ProcessDataAssignment(IConnectionBlock assignToBlock, string assignToMemberName, Syntax assignFromSyntax, bool connectLiterals = true);

	IConnectionBlock? ProcessPortDataAssignment(IConnectionPort toPort, string assignToMemberName, Syntax assignFromSyntax);

	void ProcessInitializer(IComponent comp, InitializerSyntax initializerSyntax);

	void ExecutePropertyAssignment(IComponent comp, AssignmentSyntax assignmentSyntax);

	/// <summary>
	/// Processes comments in the session and creates NotesBlocks for each CommentSyntax
	/// </summary>
	/// <param name="partId">PartId to assign that comment</param>
	void ProcessComments(int partId);
}
