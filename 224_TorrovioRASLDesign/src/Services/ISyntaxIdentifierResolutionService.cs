/*
 * Reads identifiers in parsed syntax back into design terms during a creation session that
 * Initialize binds. It resolves them to component identities, member names, components and
 * sub-property chains.
 */
namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Design;

using Torrovio.RASL.Syntax;

using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Handles parsing and resolution of syntax identifiers and runtime name strings. Resolves
/// auto-generated runtime identifiers to component identities and members, navigates sub-property
/// paths, and resolves parameter identifier blocks from identifier syntax. Distinguishes between
/// directly named members versus independent local variables. Provides event identifier parsing
/// and handles both named member references and independent local variable resolution.
/// </summary>
public interface ISyntaxIdentifierResolutionService {

	void Initialize(IAutomationCreationSession session);

	/// <summary>
	/// Gives the block for a parameter identifier and returns the parameter's name through the out
	/// parameter; both results are nullable.
	/// </summary>
	IConnectionBlock? GetParameterIdentifierBlock(ParameterIdentifierSyntax parameterIdentifier, out string? parameterName);

	/// <summary>
	/// The bool result says whether the identifier was resolved; compId and memberName are nullable
	/// outputs.
	/// </summary>
	bool ParseIdentifier(IdentifierSyntax identifier, out ComponentIdentity? compId, out string? memberName);

	/// <summary>
	/// Same as the overload above, and also returns the resolved component.
	/// </summary>
	bool ParseIdentifier(IdentifierSyntax identifier, out ComponentIdentity? compId, out string? memberName, out IComponent? comp);

	/// <summary>
	/// Walks memberString from instance and gives the deepest PropertyInfo, the sub-property text
	/// and the final member name.
	/// </summary>
	bool IsSubProperty(object instance, string memberString, out PropertyInfo deepestProperty, out string subPropertyText, out string finalMemberName);

	IComponent GetComponent(IDesignComponent designComp, string identifier);

	bool MatchesIdentifier(IComponent component, string identifier);

	/// <summary>
	/// Three overloads of increasing detail: a plain check, then event and event property names,
	/// then the owner name as well.
	/// </summary>
	bool IsEventIdentifier(string identifier);
	bool IsEventIdentifier(string identifier, out string? eventName, out string? eventPropertyName);
	bool IsEventIdentifier(string identifier, out string? eventName, out string? eventPropertyName, out string? ownerName);
}
