/*
 * Turns an event handler declaration into the designer block for that event. It first asks the
 * static member resolution service whether the identifier names a static event and, if so, builds
 * a static block from the first resolved member. Otherwise it parses the identifier into an
 * integration point, member name and component, then looks the event up on that component by name
 * and by decoded name. An identifier that resolves neither way throws.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Processes;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.RASL.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    /// <summary>
    /// Registered as a singleton IEventHandlerProcessor for the design editor container.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IEventHandlerProcessor), ServiceType.Singleton, SupportedContainers.DesignEditor)]
    public class EventHandlerProcessor : BaseSyntaxProcessor<EventHandlerSyntax>, IEventHandlerProcessor
    {
        /// <summary>
        /// Consulted before component parsing, so static events take precedence.
        /// </summary>
        private readonly IStaticMemberResolutionService mStaticMemberResolutionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHandlerProcessor"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        public EventHandlerProcessor(IMemberService memberService, IStaticMemberResolutionService staticMemberResolutionService)
            : base(memberService)
        {
            mStaticMemberResolutionService = staticMemberResolutionService;
        }

        /// <summary>
        /// Implementations should process the given syntax and return the starting point of a chain of connection blocks
        /// corresponding to the specified syntax.
        /// </summary>
        /// <param name="eventHandlerSyntax">The syntax that should be processed.</param>
        /// <returns>
        /// The starting point of a chain of connection blocks corresponding to the specified syntax.
        /// </returns>
        protected internal override IConnectionBlock InternalProcessSyntax(EventHandlerSyntax eventHandlerSyntax)
        {
            // attempt to find via static info service
            Type type;
            System.Collections.Generic.IEnumerable<MemberInfo> members;
            string rawIdentifier;
            // Static resolution runs first, so a static event wins over a component event with the
            // same identifier. Only type and the first member are used; rawIdentifier is filled
            // but not read.
            if ( mStaticMemberResolutionService.TryGetStaticMembers(eventHandlerSyntax.EventIdentifier.Identifier.Value, MemberTypes.Event, out type, out members, out rawIdentifier))
            {
                // FirstOrDefault yields null when the resolved member list is empty.
                return Session.Designer.CreateBlockForStatic(type, members.FirstOrDefault());
            }

            // Parse the identifier
            // Split into name and integration point (Please note the method is not tolerant to possible exceptions with invalid identifiers)
            ComponentIdentity integrationPoint;
            string memberName;
            IComponent component;
            // Parsing can succeed yet leave component null, in which case control reaches the
            // exception.
            if (SyntaxIdentifierResolutionService.ParseIdentifier(eventHandlerSyntax.EventIdentifier.Identifier, out integrationPoint, out memberName, out component))
            {
                if (component != null)
                {
                    EventInfo evt = MemberService.GetEvent(memberName, component);
                    if (evt == null)
                    {
                        // The raw member name is tried before the RaslMemberNameEncoder-decoded
                        // form, so an event whose real name equals the encoded text is found
                        // without decoding.
                        evt = MemberService.GetEvent(RaslMemberNameEncoder.Decode(memberName), component);
                    }

                    if (evt != null)
                    {
                        return Session.Designer.CreateComponentBlock(component, evt);
                    }
                }
            }

            // NOTE: This exception is designed to not be handled
            throw new ApplicationException($"Unable to process EventHandler Syntax: {eventHandlerSyntax}");
        }
    }
}
