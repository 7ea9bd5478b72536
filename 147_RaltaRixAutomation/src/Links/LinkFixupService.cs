/*
 * Resolves the reflection members behind a runtime link so that the link can run. Fixup skips any
 * link whose two ports already hold MemberInfo. Otherwise it fixes up the host objects, then calls
 * ResolveMember for the source port and then for the target port. ResolveMember writes MemberOwner
 * and MemberInfo onto the shared RuntimePortInfo objects. Properties go through an ordered chain
 * of lookups, while events and methods get a single lookup. A port that stays unresolved raises
 * InvalidLinkException; if the source port fails, the target port is never tried.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection.SystemMembers;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation.Links
{
    [Service(typeof(ILinkFixupService), ServiceType.Singleton, SupportedContainers.DesignEnvironment)]
    public class LinkFixupService : ILinkFixupService
    {
        /// <summary>
        /// Detail block appended to every InvalidLinkException message. The format arguments are,
        /// in order, the automator name, the component instance name, the member name and the link
        /// part id.
        /// </summary>
        private const string ERROR_DETAILS = "\r\nAutomation: {0}\r\nComponent: {1}\r\nMember Name: {2}\r\nLinkPartID: {3}";
        private readonly RaltaRix.Design.IComponentIndexService mComponentIndexService;
        private readonly IServiceProvider mServiceProvider;
        private readonly Reflection.IMemberService mMemberService;

        /// <summary>
        /// The three dependencies are stored without null checks and are used only by
        /// ResolveMember.
        /// </summary>
        public LinkFixupService(RaltaRix.Design.IComponentIndexService componentIndexService, IServiceProvider serviceProvider, Reflection.IMemberService memberService)
        {
            mComponentIndexService = componentIndexService;
            mServiceProvider = serviceProvider;
            mMemberService = memberService;
        }

        /// <summary>
        /// Fixup automator link instance references and source and target member infos
        /// </summary>
        /// <param name="link"></param>
        public void Fixup(RuntimeLink link)
        {
            if (link == null) throw new ArgumentNullException(nameof(link));

            // A link whose source and target ports both hold MemberInfo is left alone, so a second
            // call to Fixup does not repeat the host fixups.
            if (link.IsValid) return;

            // fixup target instance 
            link.TargetPortInfo.ConnectableHost.Fixup(mServiceProvider);

            // fixup source instance 
            if (link.SourcePortInfo.MemberType == MemberTypes.Property || link.SourcePortInfo.MemberType == MemberTypes.Event)
            {
                // Only property and event sources have their host fixed up; method sources keep
                // the host as given. The target host is always fixed up.
                link.SourcePortInfo.ConnectableHost.Fixup(mServiceProvider);
            }

            // fixup source and target members
            ResolveMember(link, sourcePort: true);
            // The source is resolved first. If it throws, this line is never reached and the link
            // stays invalid.
            ResolveMember(link, sourcePort: false);
        }

        /// <summary>
        /// Facilitate fix up of member.  This is called from Fixup for the source and target ports of a link.
        /// </summary>
        private void ResolveMember(RuntimeLink link, bool sourcePort)
        {
            // Chooses which end of the link to work on. Every write below goes to this shared port
            // object, so the link itself sees the result.
            RuntimePortInfo portInfo = sourcePort ? link.SourcePortInfo : link.TargetPortInfo;
            // Looks for an automator dependency whose Id equals the parent id of the member id.
            // Its ProjectId, when present, scopes the index lookup to that project.
            DesignComponentDependency projectReferenceInfoItem = link.Automator.ComponentInfo.Dependencies.FirstOrDefault(ci => ci.Id == portInfo.MemberId.ParentId);
            string projectId = projectReferenceInfoItem?.ProjectId?.ToString();
            // With no project id, either because no dependency matched or because it has no
            // ProjectId, the unscoped index lookup is used.
            portInfo.MemberOwner = string.IsNullOrEmpty(projectId) 
                ? mComponentIndexService.GetInstance(portInfo.MemberId) 
                : mComponentIndexService.GetInstance(projectId, portInfo.MemberId);

            // if no member owner present, fallback to connectable host object (if present) 
            if (portInfo.MemberOwner == null)
            {
                // The owner is the object that the event lookup, the method lookup and the general
                // property lookup search on.
                portInfo.MemberOwner = portInfo.ConnectableHost;
            }


            //------------------------------
            // Member IDs
            //------------------------------
            if (portInfo.MemberType == MemberTypes.Event)
            {
                // Events are looked up by name on the owner only; unlike properties, there is no
                // chain of fallbacks.
                portInfo.MemberInfo = Reflection.Reflector.GetEvent(portInfo.MemberName, portInfo.MemberOwner);

                // we basically require the member ID because we need member 
                // info to know how to cast a complex data type
                if (portInfo.MemberInfo == null)
                {
                    var errorArgs = string.Format(ERROR_DETAILS, link.Automator.Name, "UnknownInstance", "Unknown", link.PartId);
                    throw new InvalidLinkException("From element does not have PartId attribute." + errorArgs, link.PartId);
                }
            }
            else if (portInfo.MemberType == MemberTypes.Property)
            {
                // Hosts that supply dynamic properties are asked first, by name, on the host
                // itself rather than on MemberOwner. Every later property step runs only while
                // MemberInfo is still null, so the first lookup that succeeds wins.
                if (portInfo.ConnectableHost is IDynamicPropertyHandler)
                {
                    portInfo.MemberInfo = Reflection.Reflector.GetDynamicProperty(portInfo.MemberName, portInfo.ConnectableHost);
                }
                // If it's a subclass, try to handle properly
                if (portInfo.MemberInfo == null && ConnectableHost.GetBaseInstance((ConnectableHost)portInfo.ConnectableHost, null) != null)
                {
                    // Reflects on the host's InstanceType rather than on an object. The explicit
                    // cast in the condition above expects the host to be a ConnectableHost.
                    try
                    {
                        portInfo.MemberInfo = Reflection.Reflector.GetProperty(portInfo.MemberName, portInfo.ConnectableHost.InstanceType);
                    }
                    catch (AmbiguousMatchException)
                    {
                        // Reflection throws AmbiguousMatchException when more than one property
                        // has this name, for example one hidden with new in a subclass. The helper
                        // then takes the first match by name.
                        portInfo.MemberInfo = GetDefaultOverloadedProperty(portInfo.ConnectableHost.InstanceType, portInfo.MemberName);
                    }
                }

                // revert to traditional methods if it's not part of a subclass or a property was not found
                if (portInfo.MemberInfo == null)
                {
                    // Searches the owner found at the top of the method.
                    portInfo.MemberInfo = Reflection.Reflector.GetProperty(portInfo.MemberName, portInfo.MemberOwner);
                    if (portInfo.MemberInfo == null)
                    {
                        // Overwrites MemberOwner with the host's base instance, which may be null.
                        // The later steps do not restore the earlier owner.
                        portInfo.MemberOwner = ConnectableHost.GetBaseInstance((ConnectableHost)portInfo.ConnectableHost, null);
                        if (portInfo.MemberOwner != null)
                        {
                            portInfo.MemberInfo = mMemberService.GetProperty(portInfo.MemberName, portInfo.MemberOwner);
                        }
                    }
                }

                // If the serve automator is being hosted or the Automator has been rehosted in context (~.NET Web/Service), 
                // not able to get dynamic property for externalized Automator due to delayed ContextProxy assignment after 
                // the Automator is fixed-up and initialized.
                // Try explicitly to get the most derived concrete property on the InstanceType.
                if (portInfo.MemberInfo == null && (portInfo.ConnectableHost.IsHostingService() || portInfo.ConnectableHost.ContextProxy != null))
                {
                    // Only public instance properties on the runtime InstanceType are searched,
                    // and only for hosts that host a service or have a ContextProxy.
                    portInfo.MemberInfo = portInfo.ConnectableHost.InstanceType.GetProperty(portInfo.MemberName, BindingFlags.Public | BindingFlags.Instance);
                }

                // if it's not a base instance, it's likely a static property so attempt 
                // to resolve it on the instance type.
                if (portInfo.MemberInfo == null && ConnectableHost.GetBaseInstance((ConnectableHost)portInfo.ConnectableHost, null) == null)
                {
                    // Public static properties are tried only when the host has no base instance.
                    portInfo.MemberInfo = portInfo.ConnectableHost.InstanceType.GetProperty(portInfo.MemberName, BindingFlags.Public | BindingFlags.Static);
                }

                // try to resolve it by an alias
                if (portInfo.MemberInfo == null)
                {
                    // Matches MemberName against the alias names of the host's dynamic properties.
                    portInfo.MemberInfo = Reflection.Reflector.GetDynamicPropertyByAliasName(portInfo.MemberName, portInfo.ConnectableHost);
                }

                // fall back to the member info of the host. 
                // only do this when the host is in an error condition or it's in the context 
                // of a hosting automator.
                if (portInfo.MemberInfo == null)
                {
                    if (!portInfo.ConnectableHost.IsValid ||
                        portInfo.ConnectableHost.IsPlaceholder ||
                        portInfo.ConnectableHost.IsDeprecated ||
                        portInfo.ConnectableHost.ContextProxy != null)
                    {
                        // Binds the port to the member that describes the host itself. This
                        // happens only for hosts that are invalid, placeholders, deprecated or
                        // context-proxied.
                        portInfo.MemberInfo = portInfo.ConnectableHost.MemberInfo;
                    }
                }

                // if the mem info is still unresolved, try one last thing...
                if (portInfo.MemberInfo == null && portInfo.ConnectableHost.InstanceType != null)
                {
                    // With a name alone, Type.GetProperty searches public instance and static
                    // members and throws AmbiguousMatchException on duplicates. The InstanceType
                    // null check guards only this step.
                    portInfo.MemberInfo = portInfo.ConnectableHost.InstanceType.GetProperty(portInfo.MemberName);
                }

                // check to see if property was found 
                if (portInfo.MemberInfo == null)
                {
                    // The message carries the host's InstanceName and the member name, whichever
                    // port failed.
                    var errorArgs = string.Format(ERROR_DETAILS, link.Automator.Name, portInfo.ConnectableHost.InstanceName, portInfo.MemberName, link.PartId);
                    throw new InvalidLinkException("Unable to resolve PropertyInfo for source object." + errorArgs, link.PartId);
                }
            }
            else if (portInfo.MemberType == MemberTypes.Method)
            {
                // Methods are looked up with the parameter types (object, ExecutionEventArgs).
                Type[] methodParameterTypes = new Type[2] { typeof(object), typeof(ExecutionEventArgs) };
                portInfo.MemberInfo = Reflection.Reflector.GetMethod(portInfo.MemberName, portInfo.MemberOwner, methodParameterTypes);

                // check to see if method was found 
                if (portInfo.MemberInfo == null)
                {
                    var errorArgs = string.Format(ERROR_DETAILS, link.Automator.Name, portInfo.ConnectableHost.InstanceName, portInfo.MemberName, link.PartId);
                    throw new InvalidLinkException("Unable to resolve MethodInfo for target object." + errorArgs, link.PartId);
                }
            }
            else
            {
                // Any other member type, such as a field, is rejected, and the type is named in
                // the message.
                var errorArgs = string.Format(ERROR_DETAILS, link.Automator.Name, portInfo.ConnectableHost.InstanceName, portInfo.MemberName, link.PartId);
                throw new InvalidLinkException("Invalid source port type: " + portInfo.MemberType + errorArgs, link.PartId);
            }
        }

        /// <summary>
        /// Returns the first public property, in the order GetProperties yields them, whose name
        /// matches exactly and case-sensitively, or null when none matches.
        /// </summary>
        private PropertyInfo GetDefaultOverloadedProperty(Type type, string propName)
        {
            foreach (PropertyInfo propertyInfo in type.GetProperties())
            {
                if (propertyInfo.Name == propName)
                {
                    return propertyInfo;
                }
            }

            return null;
        }
    }
}
