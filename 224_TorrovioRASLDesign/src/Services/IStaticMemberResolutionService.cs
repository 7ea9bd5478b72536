/*
 * Looks up static members by runtime identifier name, using MemberTypes to narrow the search, for
 * example to methods only.
 */
namespace Torrovio.RASL.Design.Services;

using System.Reflection;


/// <summary>
/// Resolves static members from a runtime identifier name. When the runtime identifier is
/// recognized as a static member of the automation component type or one of its fittings,
/// the service returns the containing type along with a non-empty collection of matching
/// <see cref="MemberInfo"/> instances. When the identifier is not a recognized static member,
/// the service returns <c>false</c> with a <c>null</c> type result.
/// </summary>
public interface IStaticMemberResolutionService {
	/// <summary>
	/// Try pattern with three outputs; memberName is returned even though the summary above only
	/// describes the type and member results.
	/// </summary>
	bool TryGetStaticMembers(string identifierName, MemberTypes memberType, out Type? type, out IEnumerable<MemberInfo>? memberInfos, out string memberName);
}
