/*
 * Exposes the prototype extension methods as a shared service that supplies its own
 * ITypeResolutionService to the dynamic-member builders. Each method checks its arguments for null
 * and then forwards to the matching MemberPrototypeSlimExtension method. Null results for
 * unresolvable types, the EventHandler fallback for events and the same-name fallback in matching
 * all come from those extensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.DynamicMembers;
using Torrovio.RaltaRix;

namespace RaltaRix.CrossPlatform.Prototypes;

/// <summary>
/// Prototype helper service class.
/// </summary>
[Service(typeof (IPrototypeHelperService), ServiceType.Shared, SupportedContainers.All)]
public class PrototypeHelperService : IPrototypeHelperService
{
  /// <summary>
  /// The service is stored without a null check. If it is null, the method, property and event
  /// builders throw ArgumentNullException when called.
  /// </summary>
  private readonly ITypeResolutionService mTypeResolutionService;

  /// <summary>
  /// Ctor.
  /// </summary>
  /// <param name="typeResolutionService">ITypeResolutionService</param>
  public PrototypeHelperService(ITypeResolutionService typeResolutionService) => mTypeResolutionService = typeResolutionService;

  /// <summary>
  /// Creates a MemberInfo from the prototype.
  /// </summary>
  /// <param name="prototype">Member prototype.</param>
  /// <returns>MemberInfo</returns>
  public MemberInfo CreateDynamicMember(MemberPrototypeSlim prototype)
  {
    // The extension dispatcher returns null for a null prototype, so this check is what turns a
    // null argument into an ArgumentNullException.
    return !(prototype == null) ? prototype.CreateDynamicMember(mTypeResolutionService) : throw new ArgumentNullException(nameof (prototype));
  }

  /// <summary>
  /// Creates a DynamicMethodInfo from the Method prototype.
  /// </summary>
  /// <param name="prototype">Method prototype.</param>
  /// <returns>DynamicMethodInfo</returns>
  public DynamicMethodInfo CreateDynamicMethod(MethodPrototypeSlim prototype)
  {
    // The result is null when the return type or any parameter type name cannot be resolved.
    return !(prototype == null) ? prototype.CreateDynamicMethod(mTypeResolutionService) : throw new ArgumentNullException(nameof (prototype));
  }

  /// <summary>
  /// Creates a DynamicPropertyInfo from the property prototype.
  /// </summary>
  /// <param name="prototype">property prototype.</param>
  /// <returns>DynamicPropertyInfo</returns>
  public DynamicPropertyInfo CreateDynamicProperty(PropertyPrototypeSlim prototype)
  {
    // The result is null when the property's type name cannot be resolved.
    return !(prototype == null) ? prototype.CreateDynamicProperty(mTypeResolutionService) : throw new ArgumentNullException(nameof (prototype));
  }

  /// <summary>
  /// Creates a DynamicEventInfo from the event prototype.
  /// </summary>
  /// <param name="prototype">Event prototype.</param>
  /// <returns>DynamicEventInfo</returns>
  public DynamicEventInfo CreateDynamicEvent(EventPrototypeSlim prototype)
  {
    // With the service set, this is never null for a non-null prototype, because an unresolved
    // event type falls back to EventHandler.
    return !(prototype == null) ? prototype.CreateDynamicEvent(mTypeResolutionService) : throw new ArgumentNullException(nameof (prototype));
  }

  /// <summary>
  /// Gets the See <see cref="T:System.Reflection.MemberInfo" /> object that matches the current prototype for a
  /// specific type. 
  /// </summary>
  /// <param name="prototype">Mmeber prototype.</param>
  /// <param name="type">Type to look for.</param>
  /// <returns>MemberInfo</returns>
  public MemberInfo GetMatchingMember(MemberPrototypeSlim prototype, System.Type type)
  {
    if (prototype == null)
      throw new ArgumentNullException(nameof (prototype));
    // Both arguments are checked here before Type.GetMember runs. A matching member is searched
    // for first, then the first member of the same name and kind.
    return !(type == null) ? prototype.GetMatchingMember(type) : throw new ArgumentNullException(nameof (type));
  }

  /// <summary>
  /// Gets the see <see cref="T:System.Reflection.MemberInfo" /> object that matches
  /// this current prototype from the specified members collection; null if not found.
  /// </summary>
  /// <param name="prototype">Member prototype.</param>
  /// <param name="members">MemberInfo collection to check.</param>
  /// <returns>MemberInfo</returns>
  public MemberInfo GetMatchingMember(
    MemberPrototypeSlim prototype,
    IEnumerable<MemberInfo> members)
  {
    if (prototype == null)
      throw new ArgumentNullException(nameof (prototype));
    // An empty members sequence yields null. A null element inside it makes the matcher throw.
    return members != null ? prototype.GetMatchingMember(members) : throw new ArgumentNullException(nameof (members));
  }
}
