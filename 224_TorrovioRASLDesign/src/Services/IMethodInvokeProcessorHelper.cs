/*
 * Does the detailed work of turning a method invoke syntax into design blocks. This covers
 * resolving goto jumps, wiring parameters onto standard or plain connection blocks, switching to
 * the best overload and marking a cast return type. Initialize supplies the creation session, the
 * syntax processor helper and the block link helper, so it is called before the other methods.
 * ApplyBestOverload also takes its own session and helper arguments. Because it replaces the block
 * in the session, callers should continue with the block it returns rather than the one passed in.
 */
namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Design.SyntaxProcessors;

using global::RaltaRix.Automation.Design;

using System.Reflection;

/// <summary>
/// Helper service for MethodInvokeProcessor to encapsulate complex method invocation logic.
/// Handles jump resolution, parameter processing, and overload finding.
/// </summary>
public interface IMethodInvokeProcessorHelper {

	/// <summary>
	/// Takes the same session, processor helper and link service types that
	/// ISyntaxProcessorInitialize hands to processors, so a processor can pass its own along.
	/// </summary>
	void Initialize(IAutomationCreationSession session, ISyntaxProcessorHelper syntaxProcessorHelper, IBlockLinkHelperService blockLinkHelperService);

	/// <summary>
	/// Resolves and processes a goto label jump operation.
	/// </summary>
	/// <param name="syntax">The method invoke syntax containing jump parameters.</param>
	/// <param name="labelName">The name of the label to jump to.</param>
	/// <returns>The goto label block if found, null otherwise.</returns>
	IConnectionBlock? ProcessJump(MethodInvokeSyntax syntax, string labelName);

	/// <summary>
	/// Manages parameter connection and component resolution for StandardConnectionBlock instances.
	/// Handles invalid references, Uninitialized components, and type proxy behavior.
	/// </summary>
	/// <param name="syntax">The method invoke syntax containing parameter information.</param>
	/// <param name="block">The standard connection block to update.</param>
	void ProcessStandardConnectionBlockParameters(MethodInvokeSyntax syntax, IStandardConnectionBlock block);

	/// <summary>
	/// Manages parameter connection and component resolution for ConnectionBlock instances.
	/// Handles invalid references, Uninitialized components, and type proxy behavior.
	/// </summary>
	/// <param name="syntax">The method invoke syntax containing parameter information.</param>
	/// <param name="methodInfo">The method information for parameter resolution.</param>
	/// <param name="block">The connection block to update.</param>
	void ProcessConnectionBlockParameters(MethodInvokeSyntax syntax, MethodInfo methodInfo, IConnectionBlock block);

	/// <summary>
	/// Applies the best method overload to a connected block by finding the most suitable
	/// overload and replacing the block in the session.
	/// </summary>
	/// <param name="session">The automation creation session.</param>
	/// <param name="methodBlock">The current method block.</param>
	/// <param name="methodInvokeSyntax">The method invoke syntax.</param>
	/// <param name="candidateMethods">Candidate methods to select from.</param>
	/// <param name="syntaxProcessorHelper">Syntax processor helper for processing.</param>
	/// <returns>The connection block after overload application.</returns>
	IConnectionBlock ApplyBestOverload(IAutomationCreationSession session, IStandardConnectionBlock methodBlock, MethodInvokeSyntax methodInvokeSyntax, IEnumerable<MethodInfo> candidateMethods, ISyntaxProcessorHelper syntaxProcessorHelper);

	/// <summary>
	/// Sets the cast-specific return type information on the method prototype.
	/// </summary>
	/// <param name="block">The connection block containing the prototype.</param>
	/// <param name="castTypeName">The full cast type name.</param>
	void SetCastReturnTypeOnMethodPrototype(IConnectionBlock block, string castTypeName);
}
