namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Design;
using global::RaltaRix.Automation.Design;

using System.Reflection;

/// <summary>
/// Interface for different operations required to handle Blue Dot References during syntax generation
/// </summary>
public interface IBlueDotService {

	/// <summary>
	/// Binds the creation session the other lookups use.
	/// </summary>
	void Initialize(IAutomationCreationSession session);

	bool IsBlueDotReference(string memberString, out ComponentIdentity connectableId);

	/// <summary>
	/// Same check as above, taking the member string already split into its parts.
	/// </summary>
	bool IsBlueDotReference(string[] memberStringParts, out ComponentIdentity connectableId);

	/// <summary>
	/// Try pattern: on success it gives both the port and the reflected member, and either may be
	/// null.
	/// </summary>
	bool TryResolveBlueDotMember(string memberString, MemberTypes memberType, out IConnectionPort? blueDotPort, out MemberInfo? blueDotMember);

	bool TryResolveEventBlockPort(string memberString, out IConnectionPort? eventPort);
}
