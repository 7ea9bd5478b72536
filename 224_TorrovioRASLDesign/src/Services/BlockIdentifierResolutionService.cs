/*
 * Computes the dotted names RASL code uses to refer to connection blocks, ports and host members.
 * Each public method encodes the member part and adds a subproperty chain collected from the host
 * tree. It then picks a component prefix: the event name under an event ancestor, an alias for
 * entry points and labels, the plain RASL name for direct children of the automation, or a
 * parent-qualified or Globals-qualified name otherwise. Every result relies on the component info
 * and dictionary services resolving the ids involved.
 */
using Torrovio.RaltaRix;
using ComponentIdentity = RaltaRix.Design.ComponentIdentity;
using IComponentAlias = RaltaRix.Design.IComponentAlias;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls;
using RaltaRix.DynamicMembers;
using Torrovio.Core.ComponentServices;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// Object responsible for determining the name an identifier should be referenced as.
/// </summary>
[ServiceAttribute(typeof(IBlockIdentifierResolutionService), ServiceType.Singleton)]
public class BlockIdentifierResolutionService : IBlockIdentifierResolutionService
{
    private readonly IComponentDictionaryService mComponentDictionary;
    private readonly IComponentInfoService mComponentInfoService;

    /// <summary>
    /// Initializes a new instance of the <see cref="BlockIdentifierResolutionService"/> class with the specified parameters.
    /// </summary>
    /// <param name="componentInfoService">Object used to retrieve component info from an id.</param>
    /// <param name="componentDictionary">Object used to retrieve components from an id.</param>
    public BlockIdentifierResolutionService(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
    {
        mComponentDictionary = componentDictionary;
        mComponentInfoService = componentInfoService;
    }

    /// <inheritdoc />
    public string GetIdentifierName(IConnectionBlock block, ComponentIdentity automationId)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (block is ToDoMethodBlock todoBlock)
        {
            return RaslMemberNameEncoder.Encode(((DynamicMethodInfo)todoBlock.Connectable.MemberInfo).AliasName);
        }

        string subProperty = GetSubPropertyString(block.Connectable);
        string compName = GetFullComponentName(block.Connectable.InstanceUniqueId, block.Connectable);
        // A missing MemberInfo gives an empty member name, and only the direct-child branch below
        // checks for it.
        string memName = RaslMemberNameEncoder.Encode(block.Connectable.MemberInfo?.Name ?? string.Empty);

        // Check for an ancestor IConnectableEvent before falling through to other paths.
        // Any event block — page load, custom Event, or Event inside an IList — must use its own name.
        if (TryGetAncestorEventName(block.ConnectableHost, out string ancestorEventName))
        {
            // For example, a block under a Loaded event on component Page, with no subproperty and
            // member Title, gives Page.Loaded.Title.
            string memberNameForEvent = block.Connectable.MemberInfo is IMutableMember mutableForEvent
                ? RaslMemberNameEncoder.Encode(mutableForEvent.AliasName ?? memName)
                : memName;
            return $"{compName}.{ancestorEventName}{subProperty}.{memberNameForEvent}";
        }

        // If the connectable has a MemberInfo that is a mutable member, use its alias name if there is one
        if (block.Connectable.MemberInfo is IMutableMember connectableMemberInfo)
        {
            string memberName = RaslMemberNameEncoder.Encode(connectableMemberInfo.AliasName ?? memName);
            return BuildIdentifierForComponent(block.Connectable.InstanceUniqueId, automationId, subProperty, memberName, compName);
        }

        // If the connectable is from the automation we can use its name directly
        if (block.Connectable.InstanceUniqueId?.ParentId == automationId)
        {
            // Parameter hosts keep their ComponentName unencoded. Every other direct child takes
            // its RASL name from the component info service and encodes it.
            string compNameResolved = block.Connectable.RootConnectableHost is IParamHost ? block.Connectable.ComponentName : RaslMemberNameEncoder.Encode(mComponentInfoService.GetRaslName(block.Connectable.InstanceUniqueId));
            if (!string.IsNullOrWhiteSpace(memName))
            {
                // For example, component Grid1 with subproperty chain .Rows and member Count gives
                // Grid1.Rows.Count.
                return compNameResolved + subProperty + "." + memName;
            }

            return compNameResolved + subProperty;
        }

        // for all other connectables, we need to include the parent component name, ie: one.two.three
        return compName + subProperty + "." + memName;
    }

    /// <inheritdoc />
    public string GetIdentifierName(IConnectionPort port, ComponentIdentity automationId)
    {
        if (port == null)
        {
            throw new ArgumentNullException(nameof(port));
        }

        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        // Port names depend on what the port belongs to. Ports of an event block read as sender or
        // args.Member, and a NonStandardEvent uses the bare member name. Ports under an event
        // ancestor or on a method block put that name between the component and the subproperty.
        // Everything else is component, then subproperty, then port name.
        string portMemberName = RaslMemberNameEncoder.Encode(GetPortMemberName(port));

        // get subproperty if it exists
        string subProperty = GetSubPropertyString(port.ConnectableHost);

        // if this is an event we need to do return either args or sender
        if (port.ConnectionBlock.Connectable is IConnectableEvent && port.ConnectionBlock.Connectable.MemberInfo is EventInfo)
        {
            // a connectable of type Event with no host (ie: EventArgs component use the member name directly rather than args/sender
            if (port.ConnectionBlock.Connectable is NonStandardEvent)
            {
                return portMemberName;
            }

            // The comparison ignores case, but the result is always lowercase sender. Any other
            // port, such as Cancel, becomes args.Cancel.
            if (portMemberName.Equals("sender", StringComparison.OrdinalIgnoreCase))
            {
                return "sender";
            }

            return "args." + portMemberName;
        }

        // Check for an ancestor IConnectableEvent before falling through to other paths.
        // Any event block — page load, custom Event, or Event inside an IList — must use its own name.
        if (TryGetAncestorEventName(port.ConnectableHost, out string ancestorEventName))
        {
            string compName = GetComponentNameForIdentifier(port.ConnectableHost.InstanceUniqueId, automationId, port.ConnectableHost);
            return $"{compName}.{ancestorEventName}{subProperty}.{portMemberName}";
        }

        // Actions in the Events folder use their own name
        if (port.ConnectionBlock.Connectable.MemberInfo is MethodInfo memInfo)
        {
            string compName = GetComponentNameForIdentifier(port.ConnectableHost.InstanceUniqueId, automationId, port.ConnectableHost);
            // For example, port Result on method Run of component Calc gives Calc.Run.Result, with
            // any subproperty inserted right after the method name.
            return $"{compName}.{memInfo.Name}{subProperty}.{portMemberName}";
        }

        string compNameDefault = GetComponentNameForIdentifier(port.ConnectableHost.InstanceUniqueId, automationId, port.ConnectableHost);
        return compNameDefault + subProperty + "." + portMemberName;
    }

    /// <inheritdoc />
    public string GetIdentifierName(IConnectableHost host, ComponentIdentity automationId, string memberName)
    {
        if (host == null)
        {
            throw new ArgumentNullException(nameof(host));
        }

        if (ComponentIdentity.IsNullOrEmpty(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (string.IsNullOrWhiteSpace(memberName))
        {
            throw new ArgumentException("Member name cannot be null or empty.", nameof(memberName));
        }

        // The member name is encoded up front and must not be blank. Entry points and label hosts
        // that are direct children of the automation are named by their alias. Other direct
        // children follow the same rule as the block overload, and all remaining hosts get the
        // full component name.
        memberName = RaslMemberNameEncoder.Encode(memberName);

        // e.g: Prop["This is the property"]
        string subProperty = GetSubPropertyString(host);

        // get the full component name, some components, such as nested components in a list will need the name prefixed by the parent component name, ie: one.two.three
        string compName = GetFullComponentName(host.InstanceUniqueId, host);

        // if the name was passed in we need to take the parent into account as well
        // this shouldn't happen for an entrypoint, as we always want to use the name of the entry point, not its label
        if (host.InstanceUniqueId?.ParentId == automationId)
        {
            // throwIfNotFound true means a direct child missing from the component dictionary
            // throws instead of falling back to another name.
            IComponent component = mComponentDictionary.Get(host.InstanceUniqueId, throwIfNotFound: true);
            if (component is IComponentAlias componentWithAlias && (component is EntryPoint || component is LabelHost))
            {
                return componentWithAlias.AliasName + subProperty + "." + memberName;
            }

            string compNameFromCommonBase = host.RootConnectableHost is IParamHost ? host.ComponentName : RaslMemberNameEncoder.Encode(mComponentInfoService.GetRaslName(host.InstanceUniqueId));
            return compNameFromCommonBase + subProperty + "." + memberName;
        }

        return compName + subProperty + "." + memberName;
    }

    /// <inheritdoc />
    public string GetPortMemberName(IConnectionPort port)
    {
        if (port == null)
        {
            throw new ArgumentNullException(nameof(port));
        }

        // Picks the text that names a port, in priority order. The ListLoop Item header maps to
        // TYPED_ITEM. A non-editable or unedited fitting block header is used as shown. An edited
        // header falls through to the alias of a dynamic property, and the plain member name is
        // the last resort.
        if (port.FittingBlock != null && port.ConnectionBlock.Connectable is ListLoop && port.FittingBlock.ActualText == "Item")
        {
            return ((ListLoop)port.ConnectionBlock.Connectable).TYPED_ITEM;
        }

        // Some connectables will have edited headers, check for this first
        if (port.FittingBlock != null && (port.FittingBlock is not IEditableFittingBlock editable || !editable.Edited))
        {
            return port.FittingBlock.ActualText;
        }

        // order is important as some ports will need to take the name of the projection rather than the name of the projection's copy
        if (port.MemberInfo is DynamicPropertyInfo memberInfo)
        {
            return memberInfo.AliasName;
        }

        return port.MemberName;
    }

    /// <summary>
    /// Walks up the component host tree to find an <see cref="IConnectableEvent"/> ancestor and returns its RASL-encoded member name.
    /// Any connectable that is a child of an event component must use the event name rather than its own namespace-prefixed name —
    /// this covers page load blocks, custom Event members, and members inside an IList loop block.
    /// </summary>
    /// <param name="host">The connectable host to start walking from.</param>
    /// <param name="eventName">When this method returns <see langword="true"/>, the RASL-encoded name of the nearest event ancestor.</param>
    /// <returns><see langword="true"/> when an <see cref="IConnectableEvent"/> ancestor is found; otherwise <see langword="false"/>.</returns>
    private static bool TryGetAncestorEventName(IConnectableHost host, out string eventName)
    {
        eventName = null;
        // The walk starts from the parent, so a host that is itself an event is not matched, and
        // the nearest event ancestor wins.
        for (IConnectableHost ancestor = host?.ParentConnectableHost; ancestor != null; ancestor = ancestor.ParentConnectableHost)
        {
            if (ancestor is IConnectableEvent && ancestor.MemberInfo is EventInfo eventInfo)
            {
                eventName = eventInfo is IMutableMember mutableEvent
                    ? RaslMemberNameEncoder.Encode(mutableEvent.AliasName ?? eventInfo.Name)
                    : eventInfo.Name;
                return true;
            }

            // A host that is its own parent would make the walk loop forever, so it stops there.
            if (ancestor == ancestor.ParentConnectableHost)
            {
                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Collects SubProperty values from the host and each ancestor, then writes them outermost
    /// first, each with a leading dot. A host with subproperty B whose parent has A gives .A.B.
    /// Ancestors are consulted only when the host itself has a subproperty; otherwise the result is
    /// empty.
    /// </summary>
    private string GetSubPropertyString(IConnectableHost connectable)
    {
        List<IConnectableHost> connectableHosts = [];
        if (!string.IsNullOrEmpty(connectable.SubProperty))
        {
            connectableHosts.Add(connectable);
        }
        else
        {
            return string.Empty;
        }

        for (IConnectableHost host = connectable.ParentConnectableHost; host != null; host = host.ParentConnectableHost)
        {
            if (!string.IsNullOrEmpty(host.SubProperty))
            {
                connectableHosts.Add(host);
            }
        }

        StringBuilder builder = new StringBuilder();
        for (int i = connectableHosts.Count - 1; i >= 0; i--)
        {
            _ = builder.Append('.').Append(connectableHosts[i].SubProperty);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Names a component for use as a prefix. With a real id and a host that is not a placeholder,
    /// children of list or hash table data types become Globals. plus the encoded name. Design
    /// components use their own RASL name, and anything else is prefixed by its parent's RASL name,
    /// such as Form1.Button1. Placeholders and hosts without an id fall back to the parent host's
    /// ComponentName, or their own when there is no parent.
    /// </summary>
    private string GetFullComponentName(ComponentIdentity instanceUniqueId, IConnectableHost connectableHost)
    {
        if (!ComponentIdentity.IsNullOrEmpty(instanceUniqueId) && !connectableHost.IsPlaceholder)
        {
            string compName = mComponentInfoService.GetRaslName(instanceUniqueId);
            if (mComponentInfoService.GetDesignComponentKind(instanceUniqueId.ParentId).In(DesignComponentKind.ListDataType, DesignComponentKind.HashTableDataType))
            {
                return "Globals." + RaslMemberNameEncoder.Encode(compName);
            }

            if (mComponentInfoService.IsDesignComponent(instanceUniqueId))
            {
                return compName;
            }

            string parentCompName = mComponentInfoService.GetRaslName(instanceUniqueId.ParentId);
            return parentCompName + "." + compName;
        }

        if (connectableHost.ParentConnectableHost != null)
        {
            return connectableHost.ParentConnectableHost.ComponentName;
        }

        return connectableHost.ComponentName;
    }

    /// <summary>
    /// Follows the same rule as the direct-child branch of the block overload, without the
    /// parameter-host case. Direct children of the automation use their encoded RASL name, and
    /// everything else uses the precomputed full name.
    /// </summary>
    private string BuildIdentifierForComponent(ComponentIdentity instanceUniqueId, ComponentIdentity automationId, string subProperty, string memberName, string fullCompName)
    {
        if (instanceUniqueId.ParentId == automationId)
        {
            string instanceName = RaslMemberNameEncoder.Encode(mComponentInfoService.GetRaslName(instanceUniqueId));
            return instanceName + subProperty + "." + memberName;
        }

        return fullCompName + subProperty + "." + memberName;
    }

    /// <summary>
    /// Direct children of the automation are named by alias when they are entry points or label
    /// hosts. Otherwise they use their encoded site name, not the RASL name the other overloads
    /// use. All other components go through GetFullComponentName.
    /// </summary>
    private string GetComponentNameForIdentifier(ComponentIdentity componentId, ComponentIdentity automationId, IConnectableHost connectableHost)
    {
        if (componentId?.ParentId == automationId)
        {
            IComponent component = mComponentDictionary.Get(componentId, throwIfNotFound: true);
            if (component is IComponentAlias componentWithAlias && (component is EntryPoint || component is LabelHost))
            {
                return componentWithAlias.AliasName;
            }

            return RaslMemberNameEncoder.Encode(component.Site.Name);
        }

        return GetFullComponentName(componentId, connectableHost);
    }
}
