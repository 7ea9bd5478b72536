/*
 * Turns serializable member prototypes into dynamic reflection members, and matches prototypes
 * against real reflection members or against other prototypes. The creation methods resolve each
 * recorded type name through the supplied ITypeResolutionService. CreateDynamicMember picks the
 * method, property or event builder by the prototype's concrete kind. Matching starts in
 * GetMatchingMember, which gathers the same-named members of a type and passes each one to the
 * kind-dispatching Matches(MemberInfo), which calls the per-kind overloads that compare names and
 * built-in type names. The prototype-to-prototype overloads compare the recorded fields directly
 * and back the equality comparers on the prototype classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
#nullable disable

namespace RaltaRix.CrossPlatform.Prototypes;

/// <summary>
/// A set of extension methods on <see cref="T:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim">MemberPrototypeSlim</see>.
/// </summary>
public static class MemberPrototypeSlimExtension
{
  /// <summary>
  /// Creates a dynamic member from the specified <see cref="T:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim">MemberPrototypeSlim</see>.
  /// </summary>
  /// <param name="prototype">The prototype to use to determine the characteristics of the dynamic instance.</param>
  /// <param name="typeResolutionService">A Type resolution service, used to resolve the proper types.</param>
  /// <returns>A <see cref="T:System.Reflection.MemberInfo">MemberInfo</see> object.</returns>
  public static MemberInfo CreateDynamicMember(
    this MemberPrototypeSlim prototype,
    ITypeResolutionService typeResolutionService)
  {
    // The kind is tested method first, then property, then event. A null prototype fails every
    // pattern test and falls through to the final null instead of throwing.
    if (prototype is MethodPrototypeSlim methodPrototype)
      return methodPrototype.CreateDynamicMethod(typeResolutionService);
    if (prototype is PropertyPrototypeSlim propertyPrototype)
      return propertyPrototype.CreateDynamicProperty(typeResolutionService);
    // Any prototype that is not a method, property or event yields null, so callers must treat
    // null as "could not build".
    return prototype is EventPrototypeSlim eventPrototype ? eventPrototype.CreateDynamicEvent(typeResolutionService) : null;
  }

  /// <summary>
  /// Creates a dynamic method from the specified
  /// <see cref="T:RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim">MethodPrototypeSlim</see>.
  /// </summary>
  /// <param name="prototype">The prototype to use to determine the characteristics of the dynamic instance.</param>
  /// <param name="typeResolutionService">A Type resolution service, used to resolve the proper types.</param>
  /// <returns>A <see cref="T:RaltaRix.DynamicMembers.DynamicMethodInfo">DynamicMethodInfo</see> object.</returns>
  public static DynamicMethodInfo CreateDynamicMethod(
    this MethodPrototypeSlim prototype,
    ITypeResolutionService typeResolutionService)
  {
    if (prototype == null)
      throw new ArgumentNullException(nameof (prototype));
    if (typeResolutionService == null)
      throw new ArgumentNullException(nameof (typeResolutionService));
    // The return type is resolved before any parameter. If it fails, no parameter type is looked
    // up.
    System.Type type = typeResolutionService.GetType(prototype.ReturnTypeName);
    if (type == null)
    {
      Diagnostic.TraceWarning(TraceCategory.REFLECTION, $"MemberPrototypeSlimExtension.CreateDynamicMethod() - Cannot create dynamic method for {prototype}.  Cannot resolve return type: {prototype.ReturnTypeName}");
      // An unresolvable type is reported as a trace warning plus a null result, not an exception.
      // The warning names both the prototype and the type name that failed.
      return null;
    }
    List<DynamicParameterInfo> parameters = new List<DynamicParameterInfo>();
    // Parameters are resolved in list order. The first one whose type name cannot be resolved
    // makes the whole method return null, so a partial parameter list is never built.
    foreach (ParamPrototypeSlim parameter in prototype.Parameters)
    {
      System.Type paramType = typeResolutionService.GetType(parameter.ParamTypeName);
      if (paramType == null)
      {
        Diagnostic.TraceWarning(TraceCategory.REFLECTION, $"MemberPrototypeSlimExtension.CreateDynamicMethod() - Cannot create dynamic method for {prototype}.  Cannot resolve param type: {parameter.ParamTypeName}");
        return null;
      }
      // Position comes from the prototype rather than the loop index, so each parameter keeps its
      // recorded position whatever its place in the list.
      parameters.Add(new DynamicParameterInfo(parameter.Name, paramType, parameter.IsIn, parameter.IsOut, parameter.Position));
    }
    return new DynamicMethodInfo(prototype.Name, parameters.ToArray(), type, MemberVisibilityLevel.DefaultOn);
  }

  /// <summary>
  /// Creates a dynamic property from the specified
  /// <see cref="T:RaltaRix.CrossPlatform.Prototypes.PropertyPrototypeSlim">PropertyPrototypeSlim</see>.
  /// </summary>
  /// <param name="prototype">The prototype to use to determine the characteristics of the dynamic instance.</param>
  /// <param name="typeResolutionService">A Type resolution service, used to resolve the proper types.</param>
  /// <returns>A <see cref="T:RaltaRix.DynamicMembers.DynamicPropertyInfo">DynamicPropertyInfo</see> object.</returns>
  public static DynamicPropertyInfo CreateDynamicProperty(
    this PropertyPrototypeSlim prototype,
    ITypeResolutionService typeResolutionService)
  {
    if (prototype == null)
      throw new ArgumentNullException(nameof (prototype));
    if (typeResolutionService == null)
      throw new ArgumentNullException(nameof (typeResolutionService));
    // This follows the same resolve-or-null rule as CreateDynamicMethod, applied to the single
    // TypeName.
    System.Type type = typeResolutionService.GetType(prototype.TypeName);
    if (type == null)
    {
      Diagnostic.TraceWarning(TraceCategory.REFLECTION, $"MemberPrototypeSlimExtension.CreateDynamicProperty() - Cannot create dynamic property for {prototype}.  Cannot resolve type: {prototype.TypeName}");
      return null;
    }
    // CanRead and CanWrite are passed on as recorded. The prototype's Parameters list (indexer
    // parameters) is not used here.
    return new DynamicPropertyInfo(prototype.Name, type, prototype.CanRead, prototype.CanWrite, false, MemberVisibilityLevel.DefaultOn);
  }

  /// <summary>
  /// Creates a dynamic event from the specified
  /// <see cref="T:RaltaRix.CrossPlatform.Prototypes.EventPrototypeSlim">EventPrototypeSlim</see>.
  /// </summary>
  /// <param name="prototype">The prototype to use to determine the characteristics of the dynamic instance.</param>
  /// <param name="typeResolutionService">A Type resolution service, used to resolve the proper types.</param>
  /// <returns>A <see cref="T:RaltaRix.DynamicMembers.DynamicEventInfo">DynamicEventInfo</see> object.</returns>
  public static DynamicEventInfo CreateDynamicEvent(
    this EventPrototypeSlim prototype,
    ITypeResolutionService typeResolutionService)
  {
    if (prototype == null)
      throw new ArgumentNullException(nameof (prototype));
    if (typeResolutionService == null)
      throw new ArgumentNullException(nameof (typeResolutionService));
    // Unlike the method and property builders, an unresolvable TypeName does not fail. The event
    // falls back to typeof(EventHandler), so with both arguments non-null this builder always
    // returns an object.
    return new DynamicEventInfo(prototype.Name, typeResolutionService.GetType(prototype.TypeName) ?? typeof (EventHandler), MemberVisibilityLevel.DefaultOn);
  }

  /// <summary>
  /// Gets a member, from the specified
  /// <see cref="P:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim.MemberType" />, that
  /// matches the specified prototype.
  /// </summary>
  /// <param name="prototype">The <see cref="T:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim" /> object enclosing information about
  /// the member to find.</param>
  /// <param name="type">The type, of <see cref="P:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim.MemberType" />, to look for.
  ///  </param>
  /// <returns>The matching member or null.  If no match is made on the
  /// full signature of the member the first member of the same name is returned or
  /// null.</returns>
  public static MemberInfo GetMatchingMember(
    this MemberPrototypeSlim prototype,
    System.Type type)
  {
    // Type.GetMember(string) returns the public members with exactly that name, of every kind. All
    // overloads, and any same-named field or property, therefore go on to the list matcher.
    return !(type == null) ? prototype.GetMatchingMember(type.GetMember(prototype.Name)) : throw new ArgumentNullException(nameof (type));
  }

  /// <summary>
  /// Gets the member, from the specified
  /// <see cref="T:System.Reflection.MemberInfo">MemberInfo</see> objects, that matches the specified prototype.
  /// </summary>
  /// <param name="prototype">The "meta data" to check.</param>
  /// <param name="members">The <see cref="T:System.Reflection.MemberInfo">MemberInfo</see> objects to check.</param>
  /// <returns>The matching member or null.  If no match is made on the
  /// full signature of the member the first member of the same name and member type is returned or
  /// null.</returns>
  public static MemberInfo GetMatchingMember(
    this MemberPrototypeSlim prototype,
    IEnumerable<MemberInfo> members)
  {
    // A null sequence throws, while an empty sequence simply ends with a null result from the
    // fallback.
    if (members == null)
      throw new ArgumentNullException(nameof (members));
    // The first full match wins, in the order the sequence yields members.
    foreach (MemberInfo member in members)
    {
      // A null element in members makes Matches throw, which ends the whole search.
      if (prototype.Matches(member))
        return member;
    }
    // If no member matches fully, the first member with the same name and member kind is returned.
    // Example: a prototype for Foo with two parameters, checked against a type that only has
    // Foo(int), returns Foo(int), because the name and MemberTypes.Method agree.
    return members.FirstOrDefault<MemberInfo>(member => member.Name == prototype.Name && member.MemberType == prototype.MemberType);
  }

  /// <summary>
  /// Determines whether the specified prototype matches the
  /// <see cref="T:System.Reflection.MemberInfo">MemberInfo</see>.
  /// </summary>
  /// <param name="prototype">The "Meta Data" to check</param>
  /// <param name="memberInfo">the <see cref="T:System.Reflection.MemberInfo">MemberInfo</see> to check.</param>
  /// <returns>True if the specified prototype is a match, otherwise false.</returns>
  public static bool Matches(this MemberPrototypeSlim prototype, MemberInfo memberInfo)
  {
    if (memberInfo == null)
      throw new ArgumentException(nameof (memberInfo));
    if (prototype == null)
      throw new ArgumentNullException(nameof (prototype));
    // Property is tried first, then method, then event. A prototype of any other kind never
    // matches and gives false.
    return prototype is PropertyPrototypeSlim propertyPrototype ? propertyPrototype.Matches(memberInfo) : (prototype is MethodPrototypeSlim methodPrototype ? methodPrototype.Matches(memberInfo) : prototype is EventPrototypeSlim eventPrototype && eventPrototype.Matches(memberInfo));
  }

  /// <summary>
  /// Determines whether the specified prototype matches the
  /// <see cref="T:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim">compPrototype</see>.
  /// </summary>
  /// <param name="prototype">The "metadata" to check against.</param>
  /// <param name="compPrototype">The <see cref="T:RaltaRix.CrossPlatform.Prototypes.MemberPrototypeSlim">MemberPrototypeSlim</see> to check
  /// the prototype against.</param>
  /// <param name="simpleMatch">If simpleMatch is true, only the name of the
  /// prototypes are checked, otherwise the entire prototype is checked.</param>
  /// <returns>True if the specified prototype matches the compPrototype,
  /// otherwise false.</returns>
  public static bool Matches(
    this MemberPrototypeSlim prototype,
    MemberPrototypeSlim compPrototype,
    bool simpleMatch)
  {
    // Only prototypes of the same kind can match. A property prototype compared with a method
    // prototype, for example, falls through every branch to false.
    if (compPrototype == null)
      throw new ArgumentException(nameof (compPrototype));
    PropertyPrototypeSlim propertyPrototype = prototype as PropertyPrototypeSlim;
    PropertyPrototypeSlim compPropertyPrototype = compPrototype as PropertyPrototypeSlim;
    if (propertyPrototype != null && compPropertyPrototype != null)
      return !simpleMatch ? propertyPrototype.Matches(compPropertyPrototype) : propertyPrototype.Name == compPropertyPrototype.Name;
    MethodPrototypeSlim methodPrototype = prototype as MethodPrototypeSlim;
    MethodPrototypeSlim compMethodPrototype = compPrototype as MethodPrototypeSlim;
    if (methodPrototype != null && compMethodPrototype != null)
      return !simpleMatch ? methodPrototype.Matches(compMethodPrototype) : methodPrototype.Name == compMethodPrototype.Name;
    EventPrototypeSlim eventPrototype = prototype as EventPrototypeSlim;
    EventPrototypeSlim compEventPrototype = compPrototype as EventPrototypeSlim;
    // Reaching this line means neither pair was property/property nor method/method, so only an
    // event/event pair can still return true.
    return eventPrototype != null && compEventPrototype != null && (!simpleMatch ? eventPrototype.Matches(compEventPrototype) : eventPrototype.Name == compEventPrototype.Name);
  }

  /// <summary>
  /// Determines whether the specified <see cref="T:RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim">method
  /// prototype</see> matches the <see cref="T:System.Reflection.MethodInfo">MethodInfo</see>.
  /// </summary>
  /// <param name="prototype">The "meta data" to check against.</param>
  /// <param name="memberInfo">the <see cref="T:System.Reflection.MethodInfo">MethodInfo</see> to check against.</param>
  /// <returns>true if the method "meta data" matches the
  /// <see cref="T:System.Reflection.MethodInfo">MethodInfo</see>, otherwise false.</returns>
  public static bool Matches(this MethodPrototypeSlim prototype, MemberInfo memberInfo)
  {
    // Properties, events, fields and other non-method members never match a method prototype.
    if (!(memberInfo is MethodInfo methodInfo))
      return false;
    if (methodInfo.Name != prototype.Name)
      return false;
    // The return type is compared only when IncludeReturnType is set. It is first converted to its
    // built-in name, the same form the MethodInfo constructor stores in ReturnTypeName.
    if (BuiltinTypeHelper.GetBuiltinTypeName(methodInfo.ReturnType) != prototype.ReturnTypeName && prototype.IncludeReturnType)
      return false;
    // With IncludeParameters off, the name (and the return type, if included) decides alone. Any
    // overload of that name then matches, and GetMatchingMember takes the first one it meets.
    if (!prototype.IncludeParameters)
      return true;
    System.Reflection.ParameterInfo[] parameters = methodInfo.GetParameters();
    // A different parameter count rules the method out before any parameter is compared.
    if (parameters.Length != prototype.Parameters.Count)
      return false;
    // Parameters are paired by index, which relies on the prototype list being in declaration
    // order, as the MethodInfo constructor builds it.
    for (int index = 0; index < parameters.Length; ++index)
    {
      System.Reflection.ParameterInfo parameterInfo = parameters[index];
      ParamPrototypeSlim parameter = prototype.Parameters[index];
      // Only IsOut and the type name are checked against reflection here. IsIn and IsRef are
      // compared only by the prototype-to-prototype overload.
      if (parameterInfo.IsOut != parameter.IsOut)
        return false;
      // The parameter type goes through GetFundamentalType(false) before naming, the same step
      // ParamPrototypeSlim uses when it records ParamTypeName, so both sides are named the same
      // way.
      if (BuiltinTypeHelper.GetBuiltinTypeName(parameterInfo.ParameterType.GetFundamentalType(false)) != parameter.ParamTypeName)
        return false;
    }
    return true;
  }

  /// <summary>
  /// Determines whether the specified method prototype matches the
  /// <see cref="T:RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim">compPrototype</see>.
  /// </summary>
  /// <param name="prototype">The "meta data" to check against.</param>
  /// <param name="compPrototype">The <see cref="T:RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim">prototype</see> to
  /// check against.</param>
  /// <returns>true if the prototypes match, otherwise false.</returns>
  public static bool Matches(
    this MethodPrototypeSlim prototype,
    MethodPrototypeSlim compPrototype)
  {
    // A null comparison prototype never matches.
    if (compPrototype == null)
      return false;
    if (compPrototype.Name != prototype.Name)
      return false;
    // Only the receiving prototype's IncludeReturnType flag decides whether return type names are
    // compared.
    if (compPrototype.ReturnTypeName != prototype.ReturnTypeName && prototype.IncludeReturnType)
      return false;
    // Unlike the MemberInfo overload, IncludeParameters is not consulted here, so parameter lists
    // are always compared.
    if (compPrototype.Parameters.Count != prototype.Parameters.Count)
      return false;
    for (int index = 0; index < compPrototype.Parameters.Count; ++index)
    {
      ParamPrototypeSlim parameter = compPrototype.Parameters[index];
      ParamPrototypeSlim prototypeParameter = prototype.Parameters[index];
      // IsIn, IsOut, IsRef and the type name must all agree. Parameter names and positions are not
      // compared.
      if (parameter.IsIn != prototypeParameter.IsIn)
        return false;
      if (parameter.IsOut != prototypeParameter.IsOut)
        return false;
      if (parameter.IsRef != prototypeParameter.IsRef)
        return false;
      if (parameter.ParamTypeName != prototypeParameter.ParamTypeName)
        return false;
    }
    // A null generic argument list is treated as equal to an empty one. Example: comp has null and
    // prototype has an empty list, so this test passes. If prototype instead has one argument, it
    // returns false.
    if (compPrototype.IsGeneric != prototype.IsGeneric || compPrototype.ReturnGenericName != prototype.ReturnGenericName || compPrototype.GenericArguments == null && prototype.GenericArguments != null && prototype.GenericArguments.Count > 0 || prototype.GenericArguments == null && compPrototype.GenericArguments != null && compPrototype.GenericArguments.Count > 0)
      return false;
    if (compPrototype.GenericArguments != null && prototype.GenericArguments != null)
    {
      // This block is reached only when both lists are non-null, so their counts are compared
      // directly.
      if (compPrototype.GenericArguments.Count != prototype.GenericArguments.Count)
        return false;
      for (int index = 0; index < compPrototype.GenericArguments.Count; ++index)
      {
        GenericArgPrototypeSlim genericArgument = compPrototype.GenericArguments[index];
        GenericArgPrototypeSlim prototypeArgument = prototype.GenericArguments[index];
        // Arguments are paired by index and must agree on name and position. Constraints are
        // compared only by count, so two arguments with one different constraint type each still
        // match.
        if (genericArgument.Name != prototypeArgument.Name || genericArgument.Position != prototypeArgument.Position || genericArgument.ConstraintTypeNames.Count != prototypeArgument.ConstraintTypeNames.Count)
          return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Determines whether the specified <see cref="T:RaltaRix.CrossPlatform.Prototypes.PropertyPrototypeSlim">property
  /// prototype</see> matches the <see cref="T:System.Reflection.PropertyInfo">PropertyInfo</see>.
  /// </summary>
  /// <param name="prototype">The "meta data" to check against.</param>
  /// <param name="memberInfo">the <see cref="T:System.Reflection.PropertyInfo">PropertyInfo</see> to check against.</param>
  /// <returns>true if the property "meta data" matches the
  /// <see cref="T:System.Reflection.PropertyInfo">PropertyInfo</see>, otherwise false.</returns>
  public static bool Matches(this PropertyPrototypeSlim prototype, MemberInfo memberInfo)
  {
    if (!(memberInfo is PropertyInfo propertyInfo))
      return false;
    if (propertyInfo.Name != prototype.Name)
      return false;
    // Only the name and the built-in type name decide. CanRead, CanWrite and index parameters are
    // ignored, so same-named indexers of one type cannot be told apart here.
    return BuiltinTypeHelper.GetBuiltinTypeName(propertyInfo.PropertyType) == prototype.TypeName;
  }

  /// <summary>
  /// Determines whether the specified property prototype matches
  /// <see cref="T:RaltaRix.CrossPlatform.Prototypes.PropertyPrototypeSlim">compPrototype</see>.
  /// </summary>
  /// <param name="prototype">The "meta data" to check against.</param>
  /// <param name="compPrototype">The <see cref="T:RaltaRix.CrossPlatform.Prototypes.PropertyPrototypeSlim">prototype</see> to
  /// check against.</param>
  /// <returns>true if the prototypes match, otherwise false.</returns>
  public static bool Matches(
    this PropertyPrototypeSlim prototype,
    PropertyPrototypeSlim compPrototype)
  {
    if (compPrototype == null)
      return false;
    if (compPrototype.Name != prototype.Name)
      return false;
    // As in the MemberInfo overload, readability, writability and indexer parameters take no part.
    return compPrototype.TypeName == prototype.TypeName;
  }

  /// <summary>
  /// Determines whether the specified <see cref="T:RaltaRix.CrossPlatform.Prototypes.EventPrototypeSlim">event
  /// prototype</see> matches the <see cref="T:System.Reflection.EventInfo">EventInfo</see>.
  /// </summary>
  /// <param name="prototype">The "meta data" to check against.</param>
  /// <param name="memberInfo">the <see cref="T:System.Reflection.EventInfo">EventInfo</see> to check against.</param>
  /// <returns>true if the event "meta data" matches the
  /// <see cref="T:System.Reflection.EventInfo">EventInfo</see>, otherwise false.</returns>
  public static bool Matches(this EventPrototypeSlim prototype, MemberInfo memberInfo)
  {
    if (!(memberInfo is EventInfo eventInfo))
      return false;
    if (eventInfo.Name != prototype.Name)
      return false;
    // When the member implements IDynamicEventInfo, that interface's EventHandlerType is used.
    // Otherwise the reflection EventInfo's own handler type is used.
    return BuiltinTypeHelper.GetBuiltinTypeName(!(eventInfo is IDynamicEventInfo dynamicEventInfo) ? eventInfo.EventHandlerType : dynamicEventInfo.EventHandlerType) == prototype.TypeName;
  }

  /// <summary>
  /// Determines whether the specified event prototype matches a compare prototype.
  /// </summary>
  /// <param name="prototype">The "meta data" to check against.</param>
  /// <param name="compPrototype">The <see cref="T:RaltaRix.CrossPlatform.Prototypes.EventPrototypeSlim" /> to
  /// check against.</param>
  /// <returns>True if the specified prototype matches the compare prototype.</returns>
  public static bool Matches(
    this EventPrototypeSlim prototype,
    EventPrototypeSlim compPrototype)
  {
    if (compPrototype == null)
      return false;
    if (compPrototype.Name != prototype.Name)
      return false;
    // Events match on name and handler type name only.
    return compPrototype.TypeName == prototype.TypeName;
  }

  /// <summary>
  /// Determines whether the specified param prototype matches a compare prototype.
  /// </summary>
  /// <param name="prototype">The param prototype to check against.</param>
  /// <param name="compPrototype">The param prototype to check.</param>
  /// <returns>True if the specified prototype is equal to the compare prototype.</returns>
  public static bool Matches(
    this ParamPrototypeSlim prototype,
    ParamPrototypeSlim compPrototype)
  {
    // Name and Position are not compared, so two parameters at different places with the same
    // direction and type count as matching.
    if (compPrototype == null)
      return false;
    if (compPrototype.IsIn != prototype.IsIn)
      return false;
    if (compPrototype.IsOut != prototype.IsOut)
      return false;
    if (compPrototype.IsRef != prototype.IsRef)
      return false;
    if (compPrototype.IsGeneric != prototype.IsGeneric)
      return false;
    if (compPrototype.ParamTypeName != prototype.ParamTypeName)
      return false;
    if (compPrototype.GenericName != prototype.GenericName)
      return false;
    // Generic parameters are compared by count only, not by content.
    return compPrototype.GenericParameters.Count == prototype.GenericParameters.Count;
  }

  /// <summary>
  /// Determines whether the specified type prototype matches a compare prototype.
  /// </summary>
  /// <param name="prototype">The type prototype to check against.</param>
  /// <param name="compPrototype">The type prototype to check.</param>
  /// <returns>True if the specified prototype matches the compare prototype.</returns>
  public static bool Matches(
    this TypePrototypeSlim prototype,
    TypePrototypeSlim compPrototype)
  {
    // Nested data is compared only by count: two types with the same name, base, kind flags and
    // number of members match even if those members differ.
    if (compPrototype == null)
      return false;
    if (compPrototype.Name != prototype.Name)
      return false;
    if (compPrototype.BaseName != prototype.BaseName)
      return false;
    if (compPrototype.IsClass != prototype.IsClass || compPrototype.IsInterface != prototype.IsInterface || compPrototype.IsStruct != prototype.IsStruct || compPrototype.IsEnum != prototype.IsEnum || compPrototype.IsGeneric != prototype.IsGeneric)
      return false;
    if (compPrototype.GenericParameters.Count != prototype.GenericParameters.Count)
      return false;
    return compPrototype.Members.Count == prototype.Members.Count;
  }

  /// <summary>
  /// Determines whether the specified type prototype matches the specified
  /// <see cref="T:System.String">string</see> type name.
  /// </summary>
  /// <param name="prototype">The type prototype to check against.</param>
  /// <param name="typeName">The type name to check.</param>
  /// <returns>True if the specified prototype matches the type name.</returns>
  public static bool Matches(this TypePrototypeSlim prototype, string typeName)
  {
    // A null or empty name never matches, even if the prototype's own Name is empty.
    if (string.IsNullOrEmpty(typeName))
      return false;
    // An exact name match is accepted before any splitting is attempted.
    if (prototype.Name == typeName)
      return true;
    // The prototype name is split by TypeResolutionHelper.SplitTypeResolutionFriendlyName. When
    // the split yields a non-empty second part, a typeName equal to the first part also matches. A
    // name with no second part matches only exactly.
    TypeResolutionHelper.SplitTypeResolutionFriendlyName(prototype.Name, out string firstPart, out string secondPart);
    return !string.IsNullOrEmpty(secondPart) && firstPart == typeName;
  }
}
