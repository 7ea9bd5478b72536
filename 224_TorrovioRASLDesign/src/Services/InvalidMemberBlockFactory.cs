/*
 * Builds connection blocks for members that cannot be resolved, either on a live component or on a
 * component known only by its type. Both public overloads check their arguments, then share one
 * helper. The helper makes a connectable host that carries only a member prototype and runs its
 * deserialization hook, tolerating the expected resolution failure. The designer in the session
 * then turns that host into the block.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Core.ComponentServices;
namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IInvalidMemberBlockFactory), ServiceType.ServiceProvider, SupportedContainers.Automation | SupportedContainers.Controls)]
    public class InvalidMemberBlockFactory : IInvalidMemberBlockFactory
    {
        /// <summary>
        /// Used when a component instance exists: the host gets no instance type name, and the
        /// designer receives the component itself.
        /// </summary>
        public IConnectionBlock CreateInvalidMemberBlock(IAutomationCreationSession session, ComponentIdentity compId, IComponent comp, string memberName, MemberTypes memberType)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            if (compId == null)
                throw new ArgumentNullException(nameof(compId));

            if (comp == null)
                throw new ArgumentNullException(nameof(comp));

            if (string.IsNullOrWhiteSpace(memberName))
                throw new ArgumentException("Value cannot be null, empty, or whitespace.", nameof(memberName));

            var host = CreateAndInitializeConnectableHost(session, compId, memberName, memberType, null);
            return session.Designer.CreateInvalidMemberBlock(comp, host);
        }

        /// <summary>
        /// Used when only the type is known: its full name is stored on the host so the block can
        /// refer to the type without an instance.
        /// </summary>
        public IConnectionBlock CreateInvalidMemberBlock(IAutomationCreationSession session, ComponentIdentity compId, Type instanceType, string memberName, MemberTypes memberType)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            if (instanceType == null)
                throw new ArgumentNullException(nameof(instanceType));

            if (string.IsNullOrWhiteSpace(memberName))
                throw new ArgumentException("Value cannot be null, empty, or whitespace.", nameof(memberName));

            var host = CreateAndInitializeConnectableHost(session, compId, memberName, memberType, instanceType.FullName);
            return session.Designer.CreateInvalidMemberBlock(compId, instanceType, host);
        }

        private IConnectableHost CreateAndInitializeConnectableHost(IAutomationCreationSession session,
            ComponentIdentity compId, string memberName, MemberTypes memberType, string instanceTypeName)
        {
            var automator = session.Designer.Automator;
            // The host is created without member info, so the member's name and kind come only
            // from the single prototype added next.
            var host = ConnectableHostFactory.CreateConnectableHostWithoutMemberInfo(memberType, compId, automator.ServiceContainer, automator.Container);
            host.MemberPrototypes.Add(new MemberPrototype
            {
                MemberType = memberType,
                MemberName = memberName
            });

            if (instanceTypeName != null)
                host.InstanceTypeName = instanceTypeName;

            // Only CannotResolveMemberException is swallowed, because an unresolvable member is
            // the expected outcome here; any other exception from deserialization still reaches
            // the caller.
            try
            {
                host.OnDeserialization(automator.ServiceContainer);
            }
            catch (CannotResolveMemberException)
            {
                // This is an invalid member block with no real member. 
            }

            return host;
        }

    }
}
