namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

using global::RaltaRix.Automation.Design;

/// <summary>
/// Determines whether method prototypes can be directly referenced based on link conditions.
/// Handles different scenarios for event outlets linking to methods and other method prototype links.
/// </summary>
public interface IMethodReferenceResolutionService {
	/// <summary>
	/// Decides from the link's source port alone.
	/// </summary>
	bool ShouldDirectlyReference(IConnectionPort fromPort);
	/// <summary>
	/// Returns the method invoke syntax held in the input node; the name says it is also removed
	/// from that node.
	/// </summary>
	MethodInvokeSyntax RetrieveAndRemoveSyntax(SyntaxNode inputSyntax);
}
