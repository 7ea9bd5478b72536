/*
 * Turns an identifier from the syntax tree into a connection block in the current designer
 * session, either by reusing a block that already stands for it or by creating and linking a new
 * one. HandlesSyntax accepts an identifier when one of the same resolution checks that
 * InternalProcessSyntax relies on succeeds. InternalProcessSyntax tries its reuse paths in a fixed
 * order: existing host blocks, event args, scoped ports, event blocks, static members, blue-dot
 * members, event data and worker data. Only then does it resolve a PropertyInfo and decide whether
 * the tail of the execution chain can take the property or a new component block is needed. New
 * blocks are linked through ConnectBlock or ConnectAndCombineBlock and then receive any pending
 * use keys and cast type, so Session's blocks, LastExecutingBlock and pending use keys must be
 * current when this runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.Design;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Core.ComponentServices;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
  /// <summary>
  /// An <see cref="IIdentifierSyntaxProcessor"/> processes any arbitrary <see cref="IdentifierSyntax"/> into the
  /// appropriate <see cref="IConnectionBlock"/> and <see cref="IAutomationLink"/> components.
  /// </summary>
  [RaltaRix.ServiceAttribute(typeof (IIdentifierSyntaxProcessor), RaltaRix.ServiceType.ContainerSpecific, RaltaRix.SupportedContainers.Etree)]
  public class IdentifierSyntaxProcessor : BaseSyntaxProcessor<IdentifierSyntax>, IIdentifierSyntaxProcessor
  {
    /// <summary>
    /// Injected collaborators, stored as given by the constructor and used for cast lookup, static
    /// members, invalid-member blocks, use-key restoration and component ids.
    /// </summary>
    private readonly IInvalidMemberBlockFactory mInvalidMemberBlockFactory;
    private readonly IStaticMemberResolutionService mStaticMemberResolutionService;
    private readonly ICastTypeResolutionService mCastTypeResolutionService;
    private readonly IUseKeyRestorationService mUseKeyRestorationService;
    private readonly IComponentInfoService mComponentInfoService;

    public IdentifierSyntaxProcessor(IMemberService memberService,
                                     IInvalidMemberBlockFactory invalidMemberBlockFactory,
                                     IStaticMemberResolutionService staticMemberResolutionService,
                                     ICastTypeResolutionService castTypeResolutionService,
                                     IUseKeyRestorationService useKeyRestorationService,
                                     IComponentInfoService componentInfoService)
      : base(memberService)
    {
      mInvalidMemberBlockFactory = invalidMemberBlockFactory;
      mStaticMemberResolutionService = staticMemberResolutionService;
      mCastTypeResolutionService = castTypeResolutionService;
      mUseKeyRestorationService = useKeyRestorationService;
      mComponentInfoService = componentInfoService;
    }

    
    /// <summary>
    /// Accepts only IdentifierSyntax, and only when at least one of four checks passes: it parses
    /// to a component, it names a static property, it names an event, or it starts with the "args."
    /// prefix.
    /// </summary>
    public override bool HandlesSyntax(Syntax.Syntax syntax)
    {
      if (!(syntax is IdentifierSyntax identifierSyntax))
      {
        return false;
      }

      if (SyntaxIdentifierResolutionService.ParseIdentifier(identifierSyntax, out _, out _))
      {
        return true;
      }

      if (mStaticMemberResolutionService.TryGetStaticMembers(identifierSyntax.Value, MemberTypes.Property, out _, out _, out _))
      {
        return true;
      }

      if (SyntaxIdentifierResolutionService.IsEventIdentifier(identifierSyntax.Value))
      {
        return true;
      }

      // Ordinal, case-sensitive prefix test, the same one TryGetEventArgsBlock uses, so "Args.X"
      // is not accepted by this check.
      if (identifierSyntax.Value.StartsWith("args.", StringComparison.Ordinal))
      {
        return true;
      }

      return false;
    }

    /// <summary>Indexes the existing blocks in the <see cref="Session"/>, and retrieves the indicated
    /// <see cref="IConnectionBlock"/> or creates a new one.  The <see cref="BaseWorker"/> owner and the parent of this
    /// <see cref="identifierSyntax.Value"/> identifier are identified and resolved.  Then the appropriate
    /// <see cref="IAutomationLink">AutomationLink</see>s are created to connect the new block to the target block.
    /// </summary>
    ///<param name="identifierSyntax">
    /// The <see cref="Syntax.Source.WorkerParser"/> encapsulation of the ident source
    ///</param>
    ///<returns> 
    /// A <see cref="IConnectionBlock"/> action block created from the <see cref="identifierSyntax"/>
    ///</returns>
    protected internal override IConnectionBlock InternalProcessSyntax(IdentifierSyntax identifierSyntax)
    {
      // Resolved before anything else because both the reuse test and the new-block path need it;
      // a null cast type is treated below as meaning that no cast was given.
      var castType = mCastTypeResolutionService.ResolveCastType(identifierSyntax.CastTypeName);

      IComponent comp;
      // Fills compId, memberName and comp; comp stays null when the identifier names no component,
      // which selects the branch below that handles null components.
      SyntaxIdentifierResolutionService.ParseIdentifier(identifierSyntax, out var compId, out var memberName, out comp);

      if (comp is IConnectableHost existingConnectableHost)
      {
        // LastOrDefault picks the most recently added block for this host, so when several blocks
        // share the host the newest one wins.
        var existingBlock = Session.GetBlocks().LastOrDefault(b => b.Connectable == existingConnectableHost);
        if (existingBlock != null)
        {
          if (existingBlock.PreferDirectDataAssignment)
          {
            return existingBlock;
          }

          // For a loop host, a reference that is not blue-dot reuses the block already mapped to
          // this syntax, or else the loop block itself.
          var isBlueDot = BlueDotService.IsBlueDotReference(identifierSyntax.Value, out _);
          if (existingBlock.Connectable is ConnectableLoop && !isBlueDot)
          {
            var loopExecutionBlock = Session.GetBlock(identifierSyntax);
            if (loopExecutionBlock != null)
            {
              return loopExecutionBlock;
            }

            return existingBlock;
          }

          // A catch block is reused only while it is the block currently executing; otherwise
          // processing falls through to normal resolution.
          if (existingBlock is ICatchBlock && Session.LastExecutingBlock == existingBlock)
          {
            return existingBlock;
          }
        }
      }

      // With no component, the fallbacks run in this order: event args, scoped port owner,
      // existing event block, static property. The "args." check therefore wins over the scope
      // search, and null is returned when none matches.
      if (comp == null)
      {
        var eventArgsBlock = TryGetEventArgsBlock(identifierSyntax);
        if (eventArgsBlock != null)
        {
          return eventArgsBlock;
        }

        var scopedOwnerBlock = GetScopedOwnerBlock(identifierSyntax, memberName);
        if (scopedOwnerBlock != null)
        {
          return scopedOwnerBlock;
        }

        var eventId = TryGetExistingEventBlock(identifierSyntax);
        if (eventId != null)
        {
          return eventId;
        }

        if (mStaticMemberResolutionService.TryGetStaticMembers(identifierSyntax.Value, MemberTypes.Property, out var propertyType, out var members, out _))
        {
          // Only the first member returned for the static property is used to build the block.
          var staticBlock = Session.Designer.CreateBlockForStatic(propertyType, members.FirstOrDefault());
          return ConnectAndCombineBlock(identifierSyntax, staticBlock);
        }

        return null;
      }

      if (BlueDotService.TryResolveBlueDotMember(identifierSyntax.Value, MemberTypes.Property, out var blueDotOwner, out var blueDotMember))
      {
        // Reuses the executing block when it already exposes this blue-dot property for the same
        // component, so no duplicate block is created.
        if (BlockContainsPropertyInfo(Session.LastExecutingBlock, compId, blueDotMember as PropertyInfo))
        {
          return Session.LastExecutingBlock;
        }
        var blueDotBlock = Session.Designer.AddBlockFromBlueDot(blueDotOwner, blueDotMember);
        blueDotBlock = ConnectAndCombineBlock(identifierSyntax, blueDotBlock); 
        return blueDotBlock;
      }

      // An identifier that refers to an existing event block may point into the event's
      // parameters. Example: memberName "E.P.Q" gives segments ["P","Q"], so dataSource becomes
      // the type of parameter P and memberName becomes "Q"; with "E.P" the event block itself is
      // returned.
      var execBlock = TryGetExistingEventBlock(identifierSyntax);
      object dataSource = comp;
      if (execBlock != null)
      {
        var segments = memberName.Split('.').Skip(1).ToArray();
        if (segments.Length <= 1)
        {
          return execBlock;
        }

        var eventMember = execBlock.Connectable.MemberInfo as EventInfo;
        var paramType = GetEventParameterType(eventMember, segments[0]);
        if (paramType != null)
        {
          dataSource = paramType;
          memberName = string.Join(".", segments.Skip(1));
        }
      }

      // Event data is checked before worker data, and both need a dotted memberName, so a plain
      // "X" skips both.
      var eventDataBlock = TryGetEventDataBlock(identifierSyntax, comp, memberName);
      if (eventDataBlock != null)
      {
        return eventDataBlock;
      }

      var workerDataBlock = TryGetWorkerDataBlock(compId, comp, memberName);
      if (workerDataBlock != null)
      {
        return workerDataBlock;
      }

      PropertyInfo propertyToSet;
      string memberId;

      // dataSource may be a component or, after the event branch, a parameter Type. memberId comes
      // only from this call's out argument, so it is set even when the method returns false and
      // the else branch runs.
      if (SyntaxIdentifierResolutionService.IsSubProperty(dataSource, memberName, out var subProperty, out memberId, out var subPropertyName))
      {
        propertyToSet = MemberService.GetProperty(subPropertyName, subProperty.PropertyType);
      }
      else
      {
        // GetPropertyInfo may rewrite memberName to its decoded form or to "Text", and that
        // rewritten name is used for the cast-type prototype lookup later.
        propertyToSet = GetPropertyInfo(comp, memberName, out memberName);
      }

      // Fallback: the first dotted segment of the raw identifier may name a different component
      // that owns the property; if so, comp and compId switch to that component.
      if (propertyToSet == null)
      {
        var memberNameParts = identifierSyntax.Value.Split('.');
        if (memberNameParts.Length >= 2)
        {
          var candidateComponent = SyntaxIdentifierResolutionService.GetComponent(Session.Designer.Automator, memberNameParts[0]);
          if (candidateComponent != null && !ReferenceEquals(candidateComponent, comp))
          {
            propertyToSet = GetPropertyInfo(candidateComponent, memberName, out memberName);
            if (propertyToSet != null)
            {
              comp = candidateComponent;
              compId = mComponentInfoService.GetUniqueId(candidateComponent);
            }
          }
        }
      }

      // An unresolved property still gets a block, an invalid-member one, connected into the chain
      // like any other.
      if (propertyToSet == null)
      {
        var invalidBlock = mInvalidMemberBlockFactory.CreateInvalidMemberBlock(Session, compId, comp, memberName, MemberTypes.Property);
        return ConnectAndCombineBlock(identifierSyntax, invalidBlock);
      }

      // Pending use keys are matched on the syntax's string form, the same key that
      // ApplyPendingUseKeys consumes.
      var hasPendingUseKeys = Session.HasPendingUseKey(identifierSyntax.ToString());

      // Starts from LastExecutingBlock, or else the block mapped to this syntax, and follows
      // default execution links to the tail of that chain.
      var lastExecutingBlock = GetLastExecutionConnectedBlock(Session.LastExecutingBlock ?? Session.GetBlock(identifierSyntax));

      if (lastExecutingBlock == null || hasPendingUseKeys)
      {
        var componentBlock = Session.Designer.CreateComponentBlock(comp, propertyToSet, memberId);
        // With pending use keys the block is only linked, not combined, so the keys are applied to
        // this exact block rather than to a block it might merge into.
        componentBlock = hasPendingUseKeys ? ConnectBlock(identifierSyntax, componentBlock) : ConnectAndCombineBlock(identifierSyntax, componentBlock);
        ApplyPendingUseKeys(identifierSyntax, componentBlock);
        SetCastTypeOnMatchingPrototype(componentBlock, memberName, castType);
        return componentBlock;
      }

      // A block counts as empty when its properties connectable has no DefaultValues; a block that
      // is not a properties connectable also counts as empty here.
      var blockIsEmpty = string.IsNullOrEmpty((lastExecutingBlock.Connectable as IConnectableProperties)?.DefaultValues);
      var hasPropertyMatch = BlockContainsPropertyInfo(lastExecutingBlock, compId, propertyToSet);
      // If the tail lacks the property, earlier blocks reached through incoming execution links
      // are searched, and the first match becomes the reuse candidate.
      if (!hasPropertyMatch)
      {
        var blockWithProperty = FindBlockWithPropertyInChain(lastExecutingBlock, compId, propertyToSet);
        if (blockWithProperty != null)
        {
          lastExecutingBlock = blockWithProperty;
          blockIsEmpty = string.IsNullOrEmpty((lastExecutingBlock.Connectable as IConnectableProperties)?.DefaultValues);
          hasPropertyMatch = true;
        }
      }
      // An assignment whose right side is a literal always produces a new block.
      var isNotLiteralAssignment = !(identifierSyntax.Parent is AssignmentSyntax parentAssignment && parentAssignment.Right is LiteralSyntax);
      var isDistinctAssignmentRight = true;
      // For "a.X = a.Y", when the candidate block is bound to the same instance as the right side
      // and already holds Y, the assignment is not distinct, which forces a new block.
      if (identifierSyntax.Parent is AssignmentSyntax assignmentSyntax && assignmentSyntax.Right is IdentifierSyntax rightIdentifierSyntax && !ReferenceEquals(identifierSyntax, rightIdentifierSyntax))
      {
        SyntaxIdentifierResolutionService.ParseIdentifier(rightIdentifierSyntax, out var rightCompId, out var rightMemberId, out var rightComponent);
        if (rightComponent != null)
        {
          if (lastExecutingBlock.Connectable is IConnectableProperties connectableProperties && rightCompId == connectableProperties.InstanceUniqueId)
          {
            var rightProperty = GetPropertyInfo(rightComponent, rightMemberId, out _);
            if (rightProperty != null)
            {
              isDistinctAssignmentRight = !BlockContainsPropertyInfo(lastExecutingBlock, rightCompId, rightProperty);
            }
          }
        }
      }

      var castTypeMatches = BlockHasMatchingCastType(lastExecutingBlock, propertyToSet, castType);
      // Reuse needs all five conditions; if any one fails, a new component block is built below.
      if (blockIsEmpty && hasPropertyMatch && isNotLiteralAssignment && isDistinctAssignmentRight && castTypeMatches)
      {
        return lastExecutingBlock;
      }

      var newBlock = Session.Designer.CreateComponentBlock(comp, propertyToSet, memberId);
      newBlock = ConnectAndCombineBlock(identifierSyntax, newBlock);
      ApplyPendingUseKeys(identifierSyntax, newBlock);
      SetCastTypeOnMatchingPrototype(newBlock, memberName, castType);
      return newBlock;
    }

    /// <summary>
    /// Reads the delegate's Invoke signature. The "sender" parameter is matched by its own name,
    /// while every other parameter is flattened into its public readable instance properties,
    /// leaving out those declared on EventArgs itself. Names match case-insensitively and the first
    /// match wins, so the non-sender parameter's own name (such as "e") never matches.
    /// </summary>
    private Type GetEventParameterType(EventInfo eventInfo, string parameterName)
    {
      if (eventInfo == null)
      {
        return null;
      }

      var invokeMethod = eventInfo.EventHandlerType.GetMethod("Invoke");
      var parameters = invokeMethod.GetParameters();
      var parameterCollection = new List<(string Name, Type ParameterType)>();

      foreach (var parameter in parameters)
      {
        if (parameter.Name.Equals("sender", StringComparison.OrdinalIgnoreCase))
        {
          parameterCollection.Add((parameter.Name, parameter.ParameterType));
        }
        else
        {
          var properties = parameter.ParameterType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.DeclaringType != typeof(EventArgs));
          foreach (var property in properties)
          {
            parameterCollection.Add((property.Name, property.PropertyType));
          }
        }
      }

      foreach (var (name, paramType) in parameterCollection)
      {
        if (name.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
        {
          return paramType;
        }
      }

      return null;
    }

    /// <summary>
    /// Lookup order: the raw name, the decoded name, a dynamic property alias matching the raw name
    /// and then the decoded name (both case-insensitive), and finally exactly "Value" mapped to
    /// "Text". resolvedMemberName reports which name succeeded; an alias match on the raw name
    /// leaves it unchanged.
    /// </summary>
    private PropertyInfo GetPropertyInfo(IComponent component, string memberName, out string resolvedMemberName)
    {
      resolvedMemberName = memberName;
      var propertyInfo = MemberService.GetProperty(memberName, component);
      if (propertyInfo == null)
      {
        var spaceMemberName = RaslMemberNameEncoder.Decode(memberName);
        propertyInfo = MemberService.GetProperty(spaceMemberName, component);
        if (propertyInfo != null)
        {
          resolvedMemberName = spaceMemberName;
          return propertyInfo;
        }

        // A lazy query that may be enumerated twice, once for each alias comparison.
        var mappedProperties = MemberService.GetProperties(component, MemberFlags.Dynamic, PropertyFlags.None).Where(p => p is DynamicPropertyInfo).Cast<DynamicPropertyInfo>();
        propertyInfo = mappedProperties.FirstOrDefault(p => p.AliasName.Equals(memberName, StringComparison.OrdinalIgnoreCase));
        if (propertyInfo == null)
        {
          propertyInfo = mappedProperties.FirstOrDefault(p => p.AliasName.Equals(spaceMemberName, StringComparison.OrdinalIgnoreCase));
          if (propertyInfo != null)
          {
            resolvedMemberName = spaceMemberName;
          }
        }
      }

      if (propertyInfo == null && memberName == "Value")
      {
        resolvedMemberName = "Text";
        propertyInfo = MemberService.GetProperty(resolvedMemberName, component);
      }

      return propertyInfo;
    }

    /// <summary>
    /// Retrieves the existing event or wait-for-event <see cref="IConnectionBlock"/> referenced by the identifier.
    /// </summary>
    /// <returns><see cref="IConnectionBlock"/> with a connected event</returns>
    private IConnectionBlock TryGetExistingEventBlock(IdentifierSyntax identifierSyntax)
    {
      // Example: componentId "C1" and eventName "E" match an event block whose FullName is exactly
      // "C1.E", or a wait-for-event block whose FullName contains ".C1.E.". Blocks are scanned in
      // session order and the first hit is returned.
      if (SyntaxIdentifierResolutionService.IsEventIdentifier(identifierSyntax.Value, out var eventName, out _, out var componentId))
      {
        var eventFullName = componentId + "." + eventName;
        var waitForEventTargetName = "." + eventFullName + ".";

        var bridgedBlocks = Session.GetBlocks().Where(b => b is IEventBlock || b is IWaitForEventBlock).ToList();
        foreach (var block in bridgedBlocks)
        {
          if (block is IEventBlock && block.FullName.Equals(eventFullName))
          {
            return block;
          }

          if (block is IWaitForEventBlock && block.FullName.Contains(waitForEventTargetName))
          {
            return block;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// The first segment of memberName must be an event of comp, raw or decoded. The result is the
    /// block of the nearest enclosing event handler; if that handler has no block, null is returned
    /// without looking further out.
    /// </summary>
    private IConnectionBlock TryGetEventDataBlock(IdentifierSyntax identifierSyntax, IComponent comp, string memberName)
    {
      if (comp == null || string.IsNullOrWhiteSpace(memberName) || !memberName.Contains('.'))
      {
        return null;
      }

      var potentialEventName = memberName.Split('.')[0];
      var eventInfo = MemberService.GetEvent(potentialEventName, comp);
      if (eventInfo == null)
      {
        eventInfo = MemberService.GetEvent(RaslMemberNameEncoder.Decode(potentialEventName), comp);
      }

      if (eventInfo == null)
      {
        return null;
      }

      var parent = identifierSyntax as Syntax.Syntax;
      while (parent.Parent != null)
      {
        parent = parent.Parent;
        if (parent is EventHandlerSyntax eventHandlerSyntax)
        {
          return Session.GetBlock(eventHandlerSyntax);
        }
      }

      return null;
    }

    /// <summary>
    /// The first segment must name a method on comp, raw or decoded. The result is the latest block
    /// bound to the same instance whose member is a method of the resolved name, compared
    /// case-insensitively.
    /// </summary>
    private IConnectionBlock TryGetWorkerDataBlock(ComponentIdentity compId, IComponent comp, string memberName)
    {
      if (comp == null || string.IsNullOrWhiteSpace(memberName) || !memberName.Contains('.'))
      {
        return null;
      }

      var potentialMethodName = memberName.Split('.')[0];
      var methodInfos = MemberService.GetMethod(potentialMethodName, comp);
      if (methodInfos == null || !methodInfos.Any())
      {
        var decodedMethodName = RaslMemberNameEncoder.Decode(potentialMethodName);
        methodInfos = MemberService.GetMethod(decodedMethodName, comp);
        if (methodInfos == null || !methodInfos.Any())
        {
          return null;
        }

        potentialMethodName = decodedMethodName;
      }

      return Session.GetBlocks().LastOrDefault(b => b.Connectable?.InstanceUniqueId == compId && b.Connectable?.MemberInfo is MethodInfo methodInfo && methodInfo.Name.Equals(potentialMethodName, StringComparison.OrdinalIgnoreCase));
    }

    private IConnectionBlock TryGetEventArgsBlock(IdentifierSyntax identifierSyntax)
    {
      if (!identifierSyntax.Value.StartsWith("args.", StringComparison.Ordinal))
      {
        return null;
      }

      // Strips the five characters of "args.", so "args.Count" becomes "Count".
      var argsMemberName = identifierSyntax.Value.Substring(5);
      if (string.IsNullOrWhiteSpace(argsMemberName))
      {
        return null;
      }

      var parent = identifierSyntax as Syntax.Syntax;
      // Unlike TryGetEventDataBlock, the search keeps walking outward when a handler has no port
      // with this exact, case-sensitive name.
      while (parent.Parent != null)
      {
        parent = parent.Parent;
        if (parent is EventHandlerSyntax eventHandlerSyntax)
        {
          var handlerBlock = Session.GetBlock(eventHandlerSyntax);
          if (handlerBlock != null)
          {
            foreach (var port in handlerBlock.GetPorts())
            {
              if (port.MemberName == argsMemberName)
              {
                return handlerBlock;
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Walks the parent chain to find an ancestor scope (BaseBranchingSyntax, EntryPointSyntax, or
    /// EventHandlerSyntax) and checks whether any block in that scope exposes a port matching the
    /// given member name.  For an entry point, the exit point block is checked as well.
    /// </summary>
    private IConnectionBlock GetScopedOwnerBlock(Syntax.Syntax syntax, string memberName)
    {
      while (syntax.Parent != null)
      {
        syntax = syntax.Parent;

        if (syntax is BaseBranchingSyntax || syntax is EntryPointSyntax || syntax is EventHandlerSyntax)
        {
          var scopedBlock = Session.GetBlock(syntax);
          if (scopedBlock != null)
          {
            var candidateBlocks = new List<IConnectionBlock> { scopedBlock };

            if (scopedBlock is IEntryPointBlock)
            {
              // The exit point is the first one in the whole session, not one limited to this
              // scope.
              var exitPointBlock = Session.GetBlocks().FirstOrDefault(b => b is IExitPointBlock);
              if (exitPointBlock != null)
              {
                candidateBlocks.Add(exitPointBlock);
              }
            }

            foreach (var block in candidateBlocks)
            {
              foreach (var port in block.GetPorts())
              {
                if (port.MemberName == memberName)
                {
                  return block;
                }

                // A port also matches through the alias of a mutable member, compared with ordinal
                // case-sensitive equality.
                if (port.MemberInfo is IMutableMember mutableMember && mutableMember.AliasName == memberName)
                {
                  return block;
                }
              }
            }
          }
        }
      }

      return null;
    }

    private IConnectionBlock GetLastExecutionConnectedBlock(IConnectionBlock block)
    {
      if (block == null)
      {
        return null;
      }

      while (true)
      {
        // Follows only the first outgoing link of the default execution port. Example: A to B to C
        // returns C, and a block with no outgoing link is returned as is.
        var nextBlock = block.DefaultExecutionOutPort?.OutgoingLinks?.FirstOrDefault()?.ToBlock;
        if (nextBlock == null)
        {
          break;
        }

        block = nextBlock;
      }

      return block;
    }

    private IConnectionBlock FindBlockWithPropertyInChain(IConnectionBlock startBlock, ComponentIdentity compId, PropertyInfo propertyInfo)
    {
      var current = startBlock;

      while (current != null)
      {
        // Checks predecessors only, since the start block was already tested by the caller; each
        // step follows the first incoming execution link.
        var incomingLink = current.IncomingLinks?.FirstOrDefault(l => l.IsExecutionLink == true);
        current = incomingLink?.FromBlock;

        if (current != null && BlockContainsPropertyInfo(current, compId, propertyInfo))
        {
          return current;
        }
      }

      return null;
    }

    private IConnectionBlock ConnectBlock(IdentifierSyntax identifierSyntax, IConnectionBlock block)
    {
      // Only create an execution link when the identifier sits directly in a body or a UseKey.
      if (identifierSyntax.Parent is BodySyntax || identifierSyntax.Parent is UseKeySyntax)
      {
        // The link is anchored to the executing block, or else to the nearest ancestor block; when
        // neither exists the block is returned unlinked.
        var connected = Session.LastExecutingBlock ?? GetNearestAncestorBlock(identifierSyntax);
        if (connected != null)
        {
          BlockLinkHelperService.CreateExecutionLink(connected, block, identifierSyntax);
        }
      }

      return block;
    }

    private IConnectionBlock ConnectAndCombineBlock(IdentifierSyntax identifierSyntax, IConnectionBlock block)
    {
      block = ConnectBlock(identifierSyntax, block);

      // Combining may fold the block into another one, and the caller then continues with that
      // combined block.
      if (BlockLinkHelperService.TryCombineProperty(block, out var connectedBlock))
      {
        block = connectedBlock;
      }

      return block;
    }

    private void ApplyPendingUseKeys(IdentifierSyntax identifierSyntax, IConnectionBlock block)
    {
      // Consumes every pending key for this syntax in turn; LastUseKeyBlock ends up as this block
      // only when at least one key was consumed.
      while (Session.TryConsumePendingUseKey(identifierSyntax.ToString(), out var pendingUseKey))
      {
        mUseKeyRestorationService.ApplyUseKeyToBlock(block, pendingUseKey, SyntaxProcessorHelper);
        Session.LastUseKeyBlock = block;
      }
    }

    private bool BlockContainsPropertyInfo(IConnectionBlock blockToCheck, ComponentIdentity compId, PropertyInfo propertyInfo)
    {
      if (propertyInfo == null)
      {
        return false;
      }

      // True only for a properties connectable bound to the same component instance that has a
      // prototype matching the property.
      if (blockToCheck?.Connectable is IConnectableProperties && blockToCheck.Connectable.InstanceUniqueId == compId)
      {
        foreach (MemberPrototype prototype in blockToCheck.Connectable.MemberPrototypes)
        {
          if (prototype.Matches(propertyInfo, true))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Any prototype matching the property is enough. With no cast requested it must have no cast
    /// of its own; with a cast requested, its cast name must resolve to the same Type or equal the
    /// type's assembly-qualified or full name ordinally. Prototypes without a cast never match a
    /// requested cast.
    /// </summary>
    private bool BlockHasMatchingCastType(IConnectionBlock blockToCheck, PropertyInfo propertyInfo, Type castType)
    {
      if (propertyInfo == null || blockToCheck?.Connectable?.MemberPrototypes == null)
      {
        return false;
      }

      foreach (MemberPrototype prototype in blockToCheck.Connectable.MemberPrototypes)
      {
        if (!prototype.Matches(propertyInfo, true))
        {
          continue;
        }

        if (castType == null)
        {
          if (!string.IsNullOrWhiteSpace(prototype.CastTypeName))
          {
            continue;
          }

          return true;
        }

        if (!string.IsNullOrWhiteSpace(prototype.CastTypeName))
        {
          var resolvedPrototypeType = mCastTypeResolutionService.ResolveCastType(prototype.CastTypeName);
          if (resolvedPrototypeType != null && resolvedPrototypeType == castType)
          {
            return true;
          }

          if (string.Equals(prototype.CastTypeName, castType.AssemblyQualifiedName, StringComparison.Ordinal) || string.Equals(prototype.CastTypeName, castType.FullName, StringComparison.Ordinal))
          {
            return true;
          }
        }
      }

      return false;
    }

    private void SetCastTypeOnMatchingPrototype(IConnectionBlock block, string memberName, Type castType)
    {
      if (castType == null || string.IsNullOrWhiteSpace(memberName))
      {
        return;
      }

      // Only the first prototype whose MemberName equals memberName exactly (ordinal) receives the
      // cast.
      var prototype = block?.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(prototype => string.Equals(prototype.MemberName, memberName, StringComparison.Ordinal));
      if (prototype == null)
      {
        return;
      }

      // Stores the assembly-qualified name, falling back to the full name, which is the form
      // BlockHasMatchingCastType compares against.
      prototype.CastTypeName = castType.AssemblyQualifiedName ?? castType.FullName;

      if (block is IStandardConnectionBlock standardBlock)
      {
        // For standard blocks, the fitting attached to this member, if any, is asked to refresh
        // after the cast change.
        var fittingBlock = FittingHelperService.GetFitting(standardBlock, memberName);
        if (fittingBlock != null)
        {
          fittingBlock.RefreshFitting();
        }
      }
    }

    /// <summary>
    /// Returns the last Value from the split Syntax.Value string collection, which is the actual property name of these properties
    /// </summary>
    public string GetDataMemberName(Syntax.Syntax syntax)
    {
      // The direct cast throws InvalidCastException for any other syntax. Example: "A.B.C" gives
      // "C", and a value without dots is returned whole.
      var identifierSyntax = (IdentifierSyntax)syntax;
      return identifierSyntax.Value.Split('.').LastOrDefault();
    }
  }
}
