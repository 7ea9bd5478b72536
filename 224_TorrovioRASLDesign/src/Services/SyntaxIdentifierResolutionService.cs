/*
 * Resolves the dotted identifiers of RASL syntax into design-time components, member names,
 * parameter blocks and event references within one automation creation session. Initialize must
 * run first: it stores the session and takes the component index service from the automator's
 * site, and the other methods read both fields. ParseIdentifier splits an identifier on dots and
 * resolves the first part as a design component ("Globals" maps to a global container) or as a
 * component of the automator. It then walks the later parts through GetComponent and creates a
 * placeholder component when the first lookup misses. GetComponent confirms each name match with
 * MatchesIdentifier, which climbs connectable hosts through GetParent and consumes identifier
 * parts from the end, while the event helpers reuse ParseIdentifier and fall back to static member
 * resolution.
 */
namespace Torrovio.RASL.Design.Services;

using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RASL.Design.Recording.Services;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Design;
using Torrovio.Shared;

using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using global::RaltaRix.Design;
using global::RaltaRix.DynamicMembers;
using global::RaltaRix.Reflection;
using global::RaltaRix.Utils.Extensions;

using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

[ServiceAttribute(typeof(ISyntaxIdentifierResolutionService), ServiceType.Flyweight, SupportedContainers.Studio)]
public class SyntaxIdentifierResolutionService : ISyntaxIdentifierResolutionService
{
	private readonly IComponentDictionaryService mComponentDictionaryService;
	private readonly IComponentInfoService mComponentInfoService;
	private readonly ISerializerService mSerializerService;
	private readonly IRecordingImportSessionManager mRecordingImportSessionManager;
	private readonly ILogger mLogger;
	private readonly IMemberService mMemberService;
	private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
	private readonly IGlobalContainerHelper mGlobalContainerHelper;
	private readonly IStaticMemberResolutionService mStaticMemberResolutionService;
	private readonly IAlternativeAutomationRegistry mAlternativeAutomationRegistry;
	/// <summary>
	/// Set only by Initialize and null until then, so every method that reads the session's
	/// designer, automator or blocks needs Initialize to have run first.
	/// </summary>
	private IAutomationCreationSession mSession;
	/// <summary>
	/// Taken from the automator's site in Initialize; ParseIdentifier registers placeholders in it,
	/// and GetParent uses it to look up a host's parent by InstanceUniqueId.
	/// </summary>
	private IComponentIndexService mComponentIndexService;

	public SyntaxIdentifierResolutionService(
		IComponentDictionaryService componentDictionaryService,
		IComponentInfoService componentInfoService,
		ISerializerService serializerService,
		IRecordingImportSessionManager recordingImportSessionManager,
		ILogger logger,
		IMemberService memberService,
		IStudioScopedAutomationHelper studioScopedAutomationHelper,
		IGlobalContainerHelper globalContainerHelper,
		IStaticMemberResolutionService staticMemberResolutionService,
		IAlternativeAutomationRegistry alternativeAutomationRegistry)
	{
		this.mComponentDictionaryService = componentDictionaryService;
		this.mComponentInfoService = componentInfoService;
		this.mSerializerService = serializerService;
		this.mRecordingImportSessionManager = recordingImportSessionManager;
		this.mLogger = logger;
		this.mMemberService = memberService;
		this.mStudioScopedAutomationHelper = studioScopedAutomationHelper;
		this.mGlobalContainerHelper = globalContainerHelper;
		this.mStaticMemberResolutionService = staticMemberResolutionService;
		this.mAlternativeAutomationRegistry = alternativeAutomationRegistry;
	}

	/// <summary>
	/// Initialize the service with the session.
	/// </summary>
	/// <param name="session">The session that encapsulates the scope of the resolution.</param>
	public void Initialize(IAutomationCreationSession session)
	{
		// A null session is rejected before any field is touched, so a failed call leaves the
		// earlier session in place.
		this.mSession = session ?? throw new ArgumentNullException(paramName: nameof(session));
		// The component index service is obtained through the automator's site, so an automator
		// without a site stops initialization here instead of failing later during lookups.
		var site = this.mSession.Designer.Automator.Site ?? throw new ApplicationException(message: "Session automator must be sited.");
		// Asked with throwOnError set, so a missing index service ends initialization here rather
		// than leaving the field null.
		this.mComponentIndexService = site.GetService<IComponentIndexService>(throwOnError: true);
	}

  /// <summary>
  /// Gets an identifier block given a parameter identifier. Used to either
  /// 1) retrieve a constant that is being dynamically overriden with a value from some other component or
  /// 2) retrieve all other overrided parameter values.
  /// The method recieves some extra info from the block creation session: what action this block will represent
  /// the type of block that we will be controlling with the given identifier: a flow or an opcode.
  /// Using all this info we will have to find and retrieve the needed block, and also get back the param that is being fitted.
  /// </summary>
  /// <param name="parameterIdentifier"></param>
  /// <param name="parameterName"></param>
  /// <returns></returns>
  public IConnectionBlock GetParameterIdentifierBlock(ParameterIdentifierSyntax parameterIdentifier, out string parameterName)
  {
    if (parameterIdentifier == null)
    {
      throw new ArgumentNullException(paramName: nameof(parameterIdentifier));
    }

    // The parameter name comes from the parameter part alone and is set before any block is
    // examined, so the caller receives it even when the method returns null.
    parameterName = parameterIdentifier.ParameterIdentifier.Value;
    // For "Step1.Done" the component part is "Step1" and the property part is "Done"; for "Step1"
    // the property part stays null and only the component name filters blocks.
    var identifierParts = parameterIdentifier.Identifier.Value.Split('.');
    var targetComponentName = identifierParts[0];
    string targetProperty = null;
    if (identifierParts.Length > 1)
    {
      targetProperty = identifierParts[1];
    }

    // Three or more parts, such as "A.B.C", are rejected here, after the first two parts have
    // already been read.
    if (identifierParts.Length > 2)
    {
      throw new ApplicationException("Unexpected number of parts in identifier");
    }

    // Only the session's parameter blocks are searched, in the order GetBlocks returns them, and
    // the first block with a matching fitting wins.
    var blocks = this.mSession.GetBlocks().Where(predicate: b => b is IParamBlock).Cast<global::RaltaRix.Automation.Design.ConnectionBlocks.IParamBlock>();
    foreach (var block in blocks)
    {
      //checks if this block that has a fitting is in fact the block where the given constant is located. each fitting that this block has has an uniqueID that we will test against the constant ID.
      if (block.Connectable is IComponentAlias connectable && !connectable.AliasName.Equals(targetComponentName, StringComparison.OrdinalIgnoreCase))
      {
        // A block whose connectable carries an alias is kept only if that alias equals the
        // component part, ignoring case; blocks without an alias connectable go on to the
        // exit-point test.
        continue;
      }

      // Exit-point blocks must match their entry point name against the component part and, when a
      // second part was given, their exit point name against it; "Main.Done" accepts only entry
      // point Main with exit point Done.
      if (block is IExitPointBlock exitPointBlock
        && (!exitPointBlock.EntryPointName.Equals(targetComponentName, StringComparison.OrdinalIgnoreCase)
          || (targetProperty != null && !exitPointBlock.ExitPointName.Equals(targetProperty, StringComparison.OrdinalIgnoreCase))
        ))
      {
        continue;
      }

      foreach (var fitting in block.GetFittings())
      {
        string fittingAliasName;
        // Dynamic parameters are compared by their alias name, and ordinary parameters by their
        // reflected parameter name.
        if (fitting.ParamInfo is DynamicParameterInfo dynamicParameterInfo)
        {
          fittingAliasName = dynamicParameterInfo.AliasName;
        }
        else
        {
          fittingAliasName = fitting.ParamInfo.Name;
        }

        // The comparison ignores case, and the block is returned rather than the fitting; the
        // caller already has the name through parameterName.
        if (fittingAliasName.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
        {
          return block;
        }
      }
    }

    // Reached when no searched block has a fitting named parameterName.
    return null;
  }

  /// <summary>
  /// Attempt to parse and identifier.
  /// </summary>
  /// <param name="identifier">They syntax element which is the root of the identifier syntax.</param>
  /// <param name="compId">Out parameter to return the unique id of the relevant design component.</param>
  /// <param name="memberName">Out paramther to return the member name.</param>
  /// <returns>True if the ID identifies a member, otherwise false</returns>
  /// <remarks>
  /// Only supports member names at this time (so for constants). (We can support action names in the future),
  /// </remarks>
  public bool ParseIdentifier(IdentifierSyntax identifier, out ComponentIdentity compId, out string memberName)
  {
    // Same parsing with the resolved component discarded.
    return this.ParseIdentifier(identifier, out compId, out memberName, out IComponent comp);
  }

  /// <summary>
  /// Attempt to parse and identifier.
  /// </summary>
  /// <param name="identifier">They syntax element which is the root of the identifier syntax.</param>
  /// <param name="compId">Out parameter to return the unique id of the relevant design component.</param>
  /// <param name="memberName">Out paramther to return the member name.</param>
  /// <returns>True if the ID identifies a member, otherwise false</returns>
  /// <remarks>
  /// Only supports member names at this time (so for constants). (We can support action names in the future),
  /// </remarks>
  public bool ParseIdentifier(IdentifierSyntax identifier, out ComponentIdentity compId, out string memberName, out IComponent comp)
  {
    if (identifier == null)
    {
      throw new ArgumentNullException(paramName: nameof(identifier));
    }

    // All outputs are cleared first, so the false return below leaves every one of them null.
    compId = null;
    memberName = null;
    comp = null;

    // The identifier is split on dots without removing parentheses, so each part is compared
    // exactly as written.
    var parts = identifier.Value.Split('.').ToList();

    //Single part name, e.g. IdentifierList or ExistingString

    if (parts.Count == 1)
    {
      // A single part resolves no component: compId stays null, the whole text becomes the member
      // name, and the result is still true.
      memberName = parts[0];
      return true;
    }

    //Design component [0]

    var dcomp = this.ParseDesignComponent(parts[0]);
    // When the first part names no design component, it is tried as a component of the session's
    // automator; if both fail, the method returns false with all outputs null.
    if (dcomp == null)
    {
      //Try to parse as component
      comp = this.GetComponent(mSession.Designer.Automator, parts[0]);
      if (comp == null)
      {
        return false;
      }
    }

    // With two parts, e.g. "Globals.Counter", the component is the design component itself, or the
    // automator component found above, and "Counter" becomes the member name.
    if (parts.Count == 2)
    {
      //Design comp . member
      if (comp == null)
      {
        comp = dcomp;
      }
      memberName = parts[1];
      if (comp != null)
      {
        // The unique id comes from the component info service, so it is the id of the design
        // component or the automator component resolved above.
        compId = this.mComponentInfoService.GetUniqueId(comp);
        return true;
      }
    }

    //Lots of parts - likely LastException.Name.InnerException.Name

    int lastFoundComponent = 0;
    // Only a design component as the first part reaches this walk; a component found in the
    // automator with three or more parts skips it and yields member parts from index one.
    if (comp == null)
    {
      string missingComponent = null;
      // Growing prefixes are looked up in the design component: for "App.Form.Button.Text", i=1
      // tries "App.Form" and i=2 tries "App.Form.Button", while the last part is never tried
      // because it is the member. The first miss records the missing part and stops the walk.
      for (var i = 1; i < parts.Count - 1; i++)
      {
        // We try to find a component that has a name that matches the identifier unique id. We do so as of now by
        // looking for a component with an alias that has the same name as the identifier.
        var compFound = this.GetComponent(dcomp, string.Join(separator: ".", values: parts.Take(i + 1)));
        if (compFound == null)
        {
          missingComponent = parts[i];
          break;
        }

        lastFoundComponent = i;
        comp = compFound;
      }

      // create a placeholder if the component can't be found.
      if (comp == null)
      {
        // Only a miss on the very first lookup leaves comp null, so missingComponent is always
        // parts[1] here.
        mLogger.LogWarning<SyntaxIdentifierResolutionService>(StudioLoggerConsts.AI, $"Could not find component when parsing identifier syntax. Creating placeholder component for component: {missingComponent}");

        var placeholderComponent = new PlaceholderComponent();
        comp = placeholderComponent;
        // The placeholder is added to the design component's container under the missing name,
        // which lets later GetComponent calls match it by site name.
        dcomp.Site.Container.Add(comp, missingComponent);
        var placeholderId = ComponentIdentity.Generate(prefix: "PlaceHolder");
        // A freshly generated id with the "PlaceHolder" prefix is forced on the placeholder, so it
        // has a unique id for the lookups below.
        dcomp.ForceSetId(c: comp, id: placeholderId);

        // Indexing the placeholder makes it visible to GetInstance lookups, such as those in
        // GetParent.
        mComponentIndexService.Add(comp);

        // A recording import session is optional; without one the placeholder carries no UI
        // element data and keeps its default CausesTransition.
        var session = this.mRecordingImportSessionManager.GetCurrentSession();

        if (session != null)
        {
          // The element is looked up by the design component's name and the missing part, and the
          // transition flag is copied whether or not an element is returned.
          var element = session.GetElement(appName: dcomp.Name, elementName: missingComponent, causesTransition: out bool causesTransition);
          placeholderComponent.CausesTransition = causesTransition;

          if (element == null)
          {
            this.mLogger.LogError<SyntaxProcessorHelper>(
              category: StudioLoggerConsts.AI,
              message: $"{nameof(this.ParseIdentifier)} Unable to find UI Element while creating placeholder:{placeholderId} for component:{missingComponent}");

            compId = this.mComponentInfoService.GetUniqueId(comp);
            memberName = string.Join(separator: ".", values: parts.Skip(lastFoundComponent + 1));
          }
          else
          {
            // The found UI element is stored on the placeholder as serialized JSON.
            placeholderComponent.UIElementJson = this.mSerializerService.Serialize(instance: element);
          }
        }
      }
    }

    // lastFoundComponent is the index of the last part consumed as a component: with Form and
    // Button found in "App.Form.Button.Text" it is 2 and memberName is "Text". After a placeholder
    // for Form it stays 0 and memberName is "Form.Button.Text".
    compId = this.mComponentInfoService.GetUniqueId(comp);
    memberName = string.Join(separator: ".", values: parts.Skip(lastFoundComponent + 1));
    return true;
  }

  /// <summary>
  /// Given an instance and a from the root member name build the embedded member and gets its name.
  /// This helps when we are using the result of one identifier to recursively assign its sub properties,
  /// for instance when let's say Bool.Result and the expected result is Bool.Result.Value
  /// </summary>
  /// <param name="instance">The root component</param>
  /// <param name="memberString">The string from which we want to retrieve the member property.</param>
  /// <param name="deepestProperty">The property at the deepest level of the identifier.</param>
  /// <param name="subPropertyText">The sub-properties as text.</param>
  /// <returns>True if a member property was found, otherwise false.</returns>
  public bool IsSubProperty(Object instance, String memberString, out PropertyInfo deepestProperty, out String subPropertyText, out String finalMemberName)
  {
    // An empty member string throws, while a null instance only returns false with all outputs
    // null.
    if (string.IsNullOrEmpty(memberString))
    {
      throw new ArgumentNullException(paramName: nameof(memberString));
    }

    if (instance == null)
    {
      deepestProperty = null;
      subPropertyText = null;
      finalMemberName = null;
      return false;
    }

    // Parentheses are stripped from each part, so "Result.Items(0).Count" becomes Result, Items
    // and Count: finalMemberName is "Count" and subPropertyText is "Result.Items".
    var propertyList = memberString.Split('.').Select(StripParentheses).ToArray();
    finalMemberName = propertyList.Last();
    var properties = propertyList.Take(propertyList.Length - 1).ToArray();

    subPropertyText = string.Join(separator: ".", value: properties);

    deepestProperty = null;

    //Simple property with no dots, which can never reflect to sub property
    if (propertyList.Length == 1)
    {
      // A single part cannot name a sub-property; it returns false with an empty subPropertyText
      // and a null deepestProperty.
      return false;
    }

    // The first part is resolved against the instance through the member service; each later part
    // is looked up among the public instance properties of the previous property's type.
    foreach (var property in properties)
    {
      //Fetch the property from the type

      if (deepestProperty == null)
      {
        // We do not find static members in this method because this is only relevant for instances.
        deepestProperty = this.mMemberService.GetProperty(propertyName: property, instance: instance);
      }
      else
      {
        deepestProperty = deepestProperty.PropertyType.GetProperty(name: property, bindingAttr: BindingFlags.Public | BindingFlags.Instance);
      }

      if (deepestProperty == null)
      {
        // The walk stops at the first part that cannot be resolved, leaving deepestProperty null.
        break;
      }
    }

    // An unresolved path throws instead of returning false, so a multi-part member string yields
    // true only when every sub-property resolved.
    if (deepestProperty == null)
    {
      // The message names the component by its site name when the instance is a component, and
      // otherwise uses the instance itself.
      var identifier = instance is IComponent instanceCastToComponent ? instanceCastToComponent.Site?.Name : instance;
      throw new ApplicationException($"Property {subPropertyText} not found on {identifier}");
    }

    return true;
  }

  /// <summary>
  /// Try to find a component with the given identifier on the given design comp.
  /// This can either be a component alias for a top level component
  /// </summary>
  /// <param name="designComp"></param>
  /// <param name="identifier"></param>
  /// <returns></returns>
  public IComponent GetComponent(IDesignComponent designComp, String identifier)
  {
    if (designComp == null)
    {
      throw new ArgumentNullException(paramName: nameof(designComp));
    }

    // An empty or whitespace identifier throws instead of returning null.
    if (string.IsNullOrWhiteSpace(identifier))
    {
      throw new ArgumentNullException(paramName: nameof(identifier));
    }

    // Only the last part, with parentheses removed, is compared with candidate names; the full
    // part list is then checked by MatchesIdentifier.
    var identParts = identifier.Split('.').Select(s => this.StripParentheses(memberName: s)).ToArray();
    var lastIdePart = identParts.Last();

    //Scan components from later to earlier
    for (var i = designComp.Site.Container.Components.Count - 1; i >= 0; i--)
    {
      // Components are scanned from the highest index down, so when several components match, the
      // one with the highest index is returned.
      var testComponent = designComp.Site.Container.Components[i];

      // HiddenTypeProxy entries are never returned, even if their names match.
      if (testComponent is HiddenTypeProxy)
      {
        continue;
      }

      //  First match against the alias
      if (testComponent is IComponentAlias componentAlias)
      {
        // The alias is tried first; every name test is paired with MatchesIdentifier, so a
        // component with the same name but a different parent chain is rejected.
        if (RaslMemberNameEncoder.EqualsDecoded(lastIdePart, componentAlias.AliasName) && this.MatchesIdentifier(testComponent, identParts))
        {
          return testComponent;
        }
      }

      //Then match against the control extension field suffix name
      if (testComponent.Site?.Name != null && RaslMemberNameEncoder.EqualsDecoded(lastIdePart, testComponent.Site.Name) && this.MatchesIdentifier(testComponent, identParts))
      {
        return testComponent;
      }

      // Finally, connectable hosts are compared by the name of the member they represent.
      if (testComponent is IConnectableHost connectableHost && connectableHost.MemberInfo != null && RaslMemberNameEncoder.EqualsDecoded(lastIdePart, connectableHost.MemberInfo.Name) && this.MatchesIdentifier(testComponent, identParts))
      {
        return testComponent;
      }
    }

    // Null when no component in the design component's container matches.
    return null;
  }

  /// <summary>
  /// Check if the component matches the last parts the identifier. For instance if you are looking for "{Result.Element}"
  /// this will match if the component is a type code/op code component named Result, and which has a sub property named
  /// Element set on it.
  /// </summary>
  /// <param name="component"></param>
  /// <param name="identifier"></param>
  /// <returns></returns>
  public bool MatchesIdentifier(IComponent component, String identifier)
  {
    if (component == null)
    {
      throw new ArgumentNullException(paramName: nameof(component));
    }

    if (string.IsNullOrWhiteSpace(identifier))
    {
      throw new ArgumentNullException(paramName: nameof(identifier));
    }

    // Parts are stripped of parentheses before matching, so "Result.Element(1)" is compared as
    // Result and Element.
    var identifierParts = identifier.Split('.').Select(s => this.StripParentheses(memberName: s)).ToArray();
    return this.MatchesIdentifier(component: component, cleanParts: identifierParts);
  }

  /// <summary>
  /// Checks if the given identifier points at an event on a component
  /// </summary>
  /// <param name="identifier"></param>
  /// <returns></returns>
  public bool IsEventIdentifier(string identifier)
  {
    // Same check with the event name and property path discarded.
    return this.IsEventIdentifier(identifier: identifier, eventName: out string _, eventPropertyName: out string _);
  }

  /// <summary>
  /// Checks if the given identifier points at an event on a component
  /// </summary>
  /// <param name="identifier"></param>
  /// <param name="eventName"></param>
  /// <param name="eventPropertyName"></param>
  /// <returns></returns>
  public bool IsEventIdentifier(string identifier, out string eventName, out string eventPropertyName)
  {
    return this.IsEventIdentifier(
      identifier: identifier,
      eventName: out eventName,
      eventPropertyName: out eventPropertyName,
      ownerName: out var _);
  }

  /// <summary>
  /// Checks if the given identifier points at an event on a component (instance or static).
  /// </summary>
  public bool IsEventIdentifier(string identifier, out string eventName, out string eventPropertyName, out string ownerName)
  {
    eventName = null;
    eventPropertyName = null;
    ownerName = null;

    // Blank input is not an event reference, and it is not passed on to ParseIdentifier, which
    // would throw for null.
    if (string.IsNullOrWhiteSpace(identifier))
    {
      return false;
    }

    // Split identifier into parts
    var identifierParts = identifier.Split('.');

    // Need at least 3 parts: ComponentAlias.EventName.PropertyName
    if (identifierParts.Length < 3)
    {
      // Two parts cannot hold both an event and a property path, so "Button.Click" returns false.
      return false;
    }

    // Try to parse as an instance event first
    var parseResult = this.ParseIdentifier(new IdentifierSyntax(identifier), out ComponentIdentity _, out string memberName, out IComponent foundComponent);
    if (parseResult && foundComponent != null)
    {
      return this.TryResolveAsInstanceEvent(comp: foundComponent, memberName: memberName, eventName: out eventName, eventPropertyName: out eventPropertyName, ownerName: out ownerName);
    }

    // No instance component found (or ParseIdentifier failed) — try as a static type.
    return this.TryResolveAsStaticEvent(identifier: identifier, eventName: out eventName, eventPropertyName: out eventPropertyName, ownerName: out ownerName);
  }

  /// <summary>
  /// Checks if the identifier could point at a static member event.
  /// </summary>
  private bool TryResolveAsStaticEvent(string identifier, out string eventName, out string eventPropertyName, out string ownerName)
  {
    eventName = null;
    eventPropertyName = null;
    ownerName = null;

    var identifierParts = identifier.Split('.');

    // Everything but the last part names the static event; the last part is the event property.
    var eventIdentifier = string.Join(separator: ".", values: identifierParts.Take(identifierParts.Length - 1));

    // Everything except the last part is resolved as a static event: "Clock.Tick.Count" asks about
    // "Clock.Tick", and "Count" becomes the event property. ownerName is null when no type is
    // returned.
    if (this.mStaticMemberResolutionService.TryGetStaticMembers(eventIdentifier, MemberTypes.Event, out Type resolvedType, out IEnumerable<MemberInfo> _, out string resolvedEventName))
    {
      eventName = resolvedEventName;
      eventPropertyName = identifierParts[identifierParts.Length - 1];
      ownerName = resolvedType?.Name;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Checks if an instance can provide an event.
  /// </summary>
  private bool TryResolveAsInstanceEvent(IComponent comp, string memberName, out string eventName, out string eventPropertyName, out string ownerName)
  {
    eventName = null;
    eventPropertyName = null;
    ownerName = null;

    // The member name must hold an event plus at least one property part, e.g. "Completed.Result".
    var memParts = memberName.Split('.');
    if (memParts.Length < 2)
    {
      return false;
    }

    // Try to get event MemberInfo
    var eventMemberName = memParts[0];
    // The event is looked up among public members, ignoring case, and the first match is used.
    var eventMemberInfo = this.mMemberService.GetMember(eventMemberName, MemberTypes.Event, comp, memberFlags: MemberFlags.IgnoreCase | MemberFlags.Public).FirstOrDefault();

    if (eventMemberInfo == null)
    {
      // When the name as written finds no event, its decoded form is tried, and that decoded name
      // becomes the reported event name.
      var decodedEventMemberName = RaslMemberNameEncoder.Decode(eventMemberName);
      eventMemberInfo = this.mMemberService.GetMember(decodedEventMemberName, MemberTypes.Event, comp, memberFlags: MemberFlags.IgnoreCase | MemberFlags.Public).FirstOrDefault();
      if (eventMemberInfo == null)
      {
        return false;
      }

      eventMemberName = decodedEventMemberName;
    }

    // It's an event registration - extract event name and property path
    eventName = eventMemberName;
    // All parts after the event are joined, so "Completed.Result.Value" gives the property path
    // "Result.Value".
    eventPropertyName = string.Join(separator: ".", values: memParts.Skip(1));
    // The owner is reported by the component's site name, or null when the component has no site.
    ownerName = comp.Site?.Name;

    return true;
  }

  /// <summary>
  /// Parse the first part of the section, which translates the RASL name of a design component
  /// to to the actual resolved design component.
  /// </summary>
  /// <param name="designCompName"></param>
  /// <returns></returns>
  private IDesignComponent ParseDesignComponent(string designCompName)
  {
    // Only the exact, case-sensitive text "Globals" takes this branch.
    if (designCompName == "Globals")
    {
      // References to the global container may use the literal scope name "Globals". The real automation id is
      // resolved through the IAlternativeAutomationRegistry, and then:
      //   1. If the automation has a scoped container, the globals live in that scoped global container.
      //   2. Otherwise, fall back to the studio's main global container.
      var realAutomationId = this.mAlternativeAutomationRegistry.ResolveRealId(this.mSession.Designer.AutomationId.ToString());
      var scopedContainerId = this.mStudioScopedAutomationHelper.GetScopedContainerId(realAutomationId);

      ComponentIdentity glbContainerId;
      if (string.IsNullOrEmpty(scopedContainerId))
      {
        // With no scoped container, the main global container id is requested without throwing.
        glbContainerId = this.mGlobalContainerHelper.GetGlobalContainerId(throwOnError: false);
      }
      else
      {
        glbContainerId = this.mGlobalContainerHelper.GetGlobalContainerId(new ComponentIdentity(scopedContainerId));
      }

      // The global container is looked up with throwIfNotFound set, so a missing one throws
      // instead of returning null.
      return this.mComponentDictionaryService.GetDesignComponent(designCompId: glbContainerId, throwIfNotFound: true);
    }

    // Other names are resolved by RASL name with throwIfNotFound cleared; ParseIdentifier relies
    // on a null result here to fall back to component lookup.
    return this.mComponentDictionaryService.GetDesignComponentByRaslName(raslName: designCompName, throwIfNotFound: false);
  }

  /// <summary>
  /// Check if the component matches the last parts the identifier.
  /// </summary>
  /// <param name="component"></param>
  /// <param name="cleanParts"></param>
  /// <returns></returns>
  /// <remarks>Note that this method expects the passed in comp to actually match the last identifier part.</remarks>
  private bool MatchesIdentifier(IComponent component, string[] cleanParts)
  {
    // Components that are not connectable hosts match only by design component: one part means the
    // component lives in the session's automator, and two parts mean the first part parses to its
    // design component.
    if (component is not IConnectableHost host)
    {
      //Design comp match, if the identifier just names the design comp.
      if (cleanParts.Length == 1)
      {
        return this.mComponentInfoService.GetDesignComponent(component) == this.mSession.Designer.Automator;
      }

      //Component match, if comp.sometext is in the identifier.
      if (cleanParts.Length == 2)
      {
        var dcomp = this.ParseDesignComponent(cleanParts[0]);
        return dcomp == this.mComponentInfoService.GetDesignComponent(component);
      }

      return false;
    }
    else
    {
      //Check for design comp match. Need to walk up the nested structure of blocks and parameter
      //hosts to get to the top.

      //Design component matching case: host's parent connectable isn't a host, and
      //referneces the automator
      if (cleanParts.Length == 1)
      {
        // A single part matches a host only when it has no parent and belongs to the session's
        // automator.
        return this.GetParent(host) == null && host.GetDesignComponent() == this.mSession.Designer.Automator;
      }

      // The walk starts at the host with i on the second-to-last part, because the caller has
      // already matched the last part.
      var current = (IComponent)host;

      // Each pass consumes sub-property parts, checks cleanParts[i] against the parent, then moves
      // i down one and climbs one level. For "App.Outer.Inner" the parent's alias Outer matches
      // part 1; at the top, part 0 "App" is tried as static name, alias, then design component.
      for (var i = cleanParts.Length - 2; i >= 0; current = this.GetParent(current))
      {
        i = this.SkipSubPropertyParts(current, cleanParts, i);

        if (i < 0)
        {
          // Every part was consumed by sub-properties, so the match holds only if the current
          // component is at the top.
          return this.GetParent(current) == null;
        }

        var parent = this.GetParent(current);

        // Last identifier part should match the alias, member name, or top component name
        if (parent == null)
        {
          if (i != 0)
          {
            // The top was reached with more than one part left, so the chain is too short for the
            // identifier.
            return false; //identifiers didn't match, return false
          }

          // If we've hit the top, match against the top component, or for static members the member name
          if (current is IConnectableHost { IsStaticMember: true } c)
          {
            // A top-level static member host is matched by its component name instead of an alias.
            return c.ComponentName.Equals(value: cleanParts[i], comparisonType: StringComparison.OrdinalIgnoreCase);
          }
          else if (this.mComponentInfoService.GetAlias(current).Equals(value: cleanParts[i], comparisonType: StringComparison.OrdinalIgnoreCase))
          {
            // The design component should be the automator
            return this.mComponentInfoService.GetDesignComponent(current) == this.mSession.Designer.Automator;
          }
          else
          {
            // Fallback: check if the identifier matches via the design component name
            return this.mComponentInfoService.GetDesignComponent(current) == this.ParseDesignComponent(cleanParts[i]);
          }
        }
        else if (!this.mComponentInfoService.GetAlias(parent).Equals(value: cleanParts[i], comparisonType: StringComparison.OrdinalIgnoreCase))
        {
          // Also check the child's member name (e.g. "IfFalse" on the false-branch block)
          if (parent is IConnectableHost parentHost && parentHost.MemberInfo != null)
          {
            if (!cleanParts[i].Equals(value: parentHost.MemberInfo.Name, comparisonType: StringComparison.OrdinalIgnoreCase))
            {
              // Outbound names let "Result" or an out parameter name stand for the parent: for a
              // non-void method, "Step.Result.Inner" accepts Result. When the part before equals
              // the member name, i-1 is consumed too, but only if it is above index 0.
              var outboundNames = this.GetOutboundMemberNames(parentHost.MemberInfo);
              if (outboundNames.Any(n => cleanParts[i].Equals(n, StringComparison.OrdinalIgnoreCase)))
              {
                // Outbound-name match: skip past the parent's member name and check the block's own member name
                if (i - 1 > 0 && parentHost.MemberInfo.Name.Equals(cleanParts[i - 1], StringComparison.OrdinalIgnoreCase))
                {
                  i--;
                }
              }
              else
              {
                return false; // didn't match
              }
            }
          }
          else if (parent is not IParamHost parentParamHost || !parentParamHost.GetParameters().Any(p => p.AliasName.Equals(cleanParts[i], StringComparison.OrdinalIgnoreCase)))
          {
            return false; // didn't match
          }
        }

        // Walk through the next level up
        i--;
      }
    }

    // Reached when every part was consumed while climbing, without an earlier rejection.
    return true;
  }

  /// <summary>
  /// If the current connectable has a sub-property, either a single or multi-part property,
  /// that matches the end of the identifier parts, then skip past it and return the adjusted index
  /// into the cleanParts array.
  /// </summary>
  /// <param name="current"></param>
  /// <param name="cleanParts"></param>
  /// <param name="index"></param>
  /// <returns></returns>
  private int SkipSubPropertyParts(IComponent current, string[] cleanParts, int index)
  {
    IConnectableHost conn = current as IConnectableHost;
    // Without a host or a sub-property, the index is returned unchanged, so nothing is skipped.
    if (conn == null || string.IsNullOrEmpty(conn.SubProperty))
    {
      return index;
    }

    // Surrounding dots are trimmed before splitting, so ".Items.Count" gives Items and Count.
    var subPropertyParts = conn.SubProperty.Trim('.').Split('.');
    // When fewer parts remain than the sub-property has, the index is returned unchanged.
    if (index - subPropertyParts.Length + 1 < 0)
    {
      return index;
    }

    // Parts are compared backwards from the index against the sub-property's last part, ignoring
    // case; any mismatch leaves the index unchanged, so skipping is all or nothing.
    for (var i = 0; i < subPropertyParts.Length; i++)
    {
      if (!cleanParts[index - i].Equals(subPropertyParts[subPropertyParts.Length - (i + 1)], StringComparison.OrdinalIgnoreCase))
      {
        return index;
      }
    }

    // With index 3 and a two-part sub-property matching parts 2 and 3, the result is 1; a negative
    // result tells the caller that all parts were consumed.
    return index - subPropertyParts.Length;
  }

  /// <summary>
  /// Get the parent of the current connectable host. I didn't want to recursively "GetHost" each time because
  /// it also returns itself in the case where the host is already a director or an entry point.
  /// </summary>
  /// <param name="current"></param>
  /// <returns></returns>
  private IComponent GetParent(IComponent current)
  {
    // Only connectable hosts have parents; anything else is treated as top level.
    var host = current as IConnectableHost;
    if (host == null)
    {
      return null;
    }

    //Normal wiring case
    if (host.ParentConnectableHost != null)
    {
      return host.ParentConnectableHost;
    }

    // ParentConnectableHost is only set for actual wired connections. For sub-expression blocks
    // (e.g. SYS_IF's false-expression) the hierarchy is encoded in InstanceUniqueId instead.
    if (!ComponentIdentity.IsNullOrEmpty(host.InstanceUniqueId))
    {
      // A null index service yields no parent here, and the result is treated like a missing
      // parent.
      var parent = this.mComponentIndexService?.GetInstance(uniqueId: host.InstanceUniqueId);
      // A lookup that returns the host itself is ignored, since returning it as its own parent
      // would keep the upward walks in MatchesIdentifier on the same component.
      if (parent != null && !ReferenceEquals(parent, current))
      {
        return parent;
      }
    }

    // Not found.
    return null;
  }

  /// <summary>
  /// Returns the set of names that may legitimately appear in a RASL identifier for the specified member's outbound (result-side) connector.
  ///
  /// For a <see cref="MethodInfo">method</see> this returns any out parameter names and, if the method is not void, "Result".
  /// For an <see cref="EventInfo">event</see> this returns the "sender" parameter name and all public readable properties of the event argument type.
  /// </summary>
  /// <param name="memberInfo">the member to interrogate.</param>
  /// <returns></returns>
  private IEnumerable<string> GetOutboundMemberNames(MemberInfo memberInfo)
  {
    // Names are produced lazily as the caller enumerates, so Any in MatchesIdentifier stops at the
    // first match.
    if (memberInfo is MethodInfo method)
    {
      if (method.ReturnType != typeof(void))
      {
        // "Result" is produced before any out parameter names, and only for methods that return a
        // value.
        yield return "Result";
      }

      foreach (var param in method.GetParameters().Where(p => p.IsOut))
      {
        yield return param.Name;
      }
    }
    else if (memberInfo is EventInfo evt)
    {
      // The parameters are read from the Invoke method of the event's handler delegate type.
      var invokeParams = evt.EventHandlerType.GetMethod("Invoke").GetParameters();

      // The event handler signature consists of a sender parameter and an event args parameter.
      // Include the parameter names themselves.
      foreach (var eventHandlerParam in invokeParams)
      {
        // RaltaRix special case for "sender"
        if (eventHandlerParam.Name.Equals("sender", StringComparison.OrdinalIgnoreCase))
        {
          // For the sender parameter, its own name is produced and its type's properties are not.
          yield return eventHandlerParam.Name;
          continue;
        }

        // And include all public readable properties of the event args.
        var properties = eventHandlerParam.ParameterType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.DeclaringType != typeof(EventArgs));
        foreach (var eventArgsProperty in properties)
        {
          yield return eventArgsProperty.Name;
        }
      }
    }
  }

  /// <summary>
  /// Removes everything from the first '(' onward: "Items(0)" becomes "Items" and "(x)" becomes an
  /// empty string, while null or empty input is returned as it is.
  /// </summary>
  private string StripParentheses(string memberName)
  {
    if (string.IsNullOrEmpty(memberName))
    {
      return memberName;
    }

    int idx = memberName.IndexOf('(');
    if (idx < 0)
    {
      return memberName;
    }

    return memberName.Substring(0, idx);
  }
}
