namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design;
using global::RaltaRix.Design;

using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Factory for creating invalid member blocks that represent unresolvable component members.
/// These blocks flag missing or broken references in the automation design.
/// </summary>
public interface IInvalidMemberBlockFactory {
	/// <summary>
	/// Creates an invalid member block for a component member that could not be resolved.
	/// </summary>
	/// <param name="session">The active syntax creation session</param>
	/// <param name="compId">The component identity reference</param>
	/// <param name="comp">The component instance</param>
	/// <param name="memberName">The name of the unresolvable member</param>
	/// <param name="memberType">The type of member (property, field, event, or method)</param>
	/// <returns>An invalid connection block representing the unresolvable reference</returns>
	IConnectionBlock CreateInvalidMemberBlock(IAutomationCreationSession session, ComponentIdentity compId, IComponent comp, string memberName, MemberTypes memberType);

	/// <summary>
	/// Creates an invalid member block for a type-level member that could not be resolved (e.g. a static member).
	/// </summary>
	/// <param name="session">The active syntax creation session</param>
	/// <param name="compId">The type identity reference</param>
	/// <param name="instanceType">The type owner</param>
	/// <param name="memberName">The name of the unresolvable member</param>
	/// <param name="memberType">The type of member (property, field, event, or method)</param>
	/// <returns>An invalid connection block representing the unresolvable reference</returns>
	IConnectionBlock CreateInvalidMemberBlock(IAutomationCreationSession session, ComponentIdentity compId, Type instanceType, string memberName, MemberTypes memberType);
}
