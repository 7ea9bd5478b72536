/*
 * Maps an endpoint prototype to the actual reflection member (method, event or property) on a
 * component. It picks the lookup target first: the given type when no component id is supplied, or
 * otherwise the instance stored in the component dictionary under that id. The member service then
 * lists candidate members by name and kind, and the first one the prototype accepts is returned.
 * The result is null when no target or no matching member is found.
 */
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using System;
using System.Linq;
using System.Reflection;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Resolves a Connectable Endpoint to a member on a component
    /// </summary>
    [Service(typeof(IConnectableMemberResolver), ServiceType.Singleton, SupportedContainers.ComponentContainer | SupportedContainers.ServiceContainer)]
    public class ConnectableMemberResolver : IConnectableMemberResolver
    {
        private readonly IMemberService mMemberService;
        private readonly IComponentDictionaryService mComponentDictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectableMemberResolver"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        /// <param name="componentDictionary">The component dictionary.</param>
        public ConnectableMemberResolver(IMemberService memberService, IComponentDictionaryService componentDictionary)
        {
            mMemberService = memberService;
            mComponentDictionary = componentDictionary;
        }

        /// <summary>
        /// Resolves the member.
        /// </summary>
        /// <param name="componentId">The Connectable guest id to resolve the member on. Used to determine the actual type of the member.</param>
        /// <param name="instanceType">The type of the component that we are looking for the member on.</param>
        /// <param name="memberPrototype">The endpoint prototype that is used to resolve the Connectable endpoint.</param>
        /// <returns>
        /// The actual method/event/property that was resolved from the member prototype
        /// </returns>
        /// <exception cref="System.ArgumentNullException">memberPrototype</exception>
        public MemberInfo ResolveMember(string componentId, Type instanceType, MemberPrototype memberPrototype)
        {
            if (memberPrototype == null)
            {
                throw new ArgumentNullException("memberPrototype");
            }

            // Holds either a Type or a component instance, because the member service is given
            // whichever one is available.
            object component = null;

            // A null, empty or whitespace id means there is no instance, so members are looked up
            // on instanceType itself.
            if (string.IsNullOrWhiteSpace(componentId))
            {
                component = instanceType;
            }
            else
            {
                // The false argument is passed as is; a missing entry leaves component null, and
                // the method then returns null.
                component = mComponentDictionary.Get(new ComponentIdentity(componentId), false);
            }

            if (component != null)
            {
                // Name and member type can match several candidates, such as overloads, so the
                // prototype's Matches with true chooses among them. FirstOrDefault gives null when
                // none match.
                return mMemberService.GetMember(memberPrototype.MemberName, memberPrototype.MemberType, component)
                    .FirstOrDefault(memberInfo => memberPrototype.Matches(memberInfo, true));

            }
            return null;
        }
    }
}
