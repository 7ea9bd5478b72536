namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design;
using global::RaltaRix.Design;

/// <summary>
/// Shared pre-check for old automations that do not support RASL generation.
/// Allows callers such as Studio UI to verify support before attempting to generate RASL.
/// </summary>
public interface IRaslSupportVerifier {

	/// <summary>
	/// Determines whether the specified automation can generate RASL syntax.
	/// </summary>
	/// <param name="automationId">The identity of the automation e.g. Automation.Diagram.</param>
	/// <returns>True when RASL generation is supported; otherwise, false.</returns>
	bool CanGenerateRasl(ComponentIdentity automationId);

	/// <summary>
	/// Determines whether the specified automation can generate a descriptive output of its contents.
	/// </summary>
	/// <param name="automationId">The identity of the automation e.g. Automation.Diagram.</param>
	/// <returns>True when description generation is supported; otherwise, false.</returns>
	bool CanGenerateDescription(ComponentIdentity automationId);
}
