/*
 * Records a method's signature in a JSON-serializable form. It holds the name (through the base
 * class), the return type name, per-parameter prototypes, generic arguments, and flags that say
 * whether parameters and return type take part in matching. It is built either empty, for
 * deserialization, or from a MethodInfo. It is compared by the Matches extensions and turned back
 * into a dynamic method by resolving its type names. IsSimple summarises whether the return type
 * and every recorded parameter are simple.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
#nullable disable

namespace RaltaRix.CrossPlatform.Prototypes;

/// <summary>
/// The prototype of a method.
/// </summary>
[Serializable]
public class MethodPrototypeSlim : MemberPrototypeSlim, IEqualityComparer<MethodPrototypeSlim>
{
  /// <summary>
  /// Holds the cached hash; zero means "not yet computed", so a computed value of zero is
  /// recomputed on every call.
  /// </summary>
  private int mHashCode;

  /// <summary>
  /// The "9i" alias for this method.  If a method alias is defined then the method
  /// has been aliased in "Designer", and the AliasName will be different from the method
  /// Name.  This feature is also used to support virtuals.
  /// </summary>
  [JsonProperty("AliasName", NullValueHandling = NullValueHandling.Ignore)]
  public string AliasName { get; set; }

  /// <summary>
  /// The name of the method's return type.
  /// </summary>
  [JsonProperty("ReturnType")]
  public string ReturnTypeName { get; set; }

  /// <summary>
  /// The method's parameters.
  /// </summary>
  [JsonProperty("Params")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public List<ParamPrototypeSlim> Parameters { get; set; }

  /// <summary>
  /// Determines whether the parameters should be "included" when comparing
  /// a prototype for a method.  This is useful for virtuals.
  /// </summary>
  [JsonProperty("IncludeParams", DefaultValueHandling = DefaultValueHandling.Ignore)]
  [DefaultValue(true)]
  public bool IncludeParameters { get; set; }

  /// <summary>
  /// Determines whether the return type should be "included" when comparing
  /// a prototype for a method.  This is useful for virtuals.
  /// </summary>
  [JsonProperty("IncludeReturnType", DefaultValueHandling = DefaultValueHandling.Ignore)]
  [DefaultValue(true)]
  public bool IncludeReturnType { get; set; }

  /// <summary>
  /// Determines whether the return type of the method is a "simple" type.  A simple type is
  /// defined as: a type that is properly handled by a <see cref="T:System.ComponentModel.TypeConverter">TypeConverter</see>.
  /// for the purposes of creating methods that can be invoked via a RelayCommand.
  /// </summary>
  [JsonProperty("SimpleReturn")]
  [DefaultValue(false)]
  public bool IsReturnTypeSimple { get; set; }

  /// <summary>
  /// Determines whether the method signature is "simple".  It is defined as: the return type, and all of it's params,
  /// are <see cref="P:RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim.IsReturnTypeSimple">simple</see> types.
  /// </summary>
  [DefaultValue(false)]
  [JsonProperty("Simple")]
  public bool IsSimple { get; set; }

  /// <summary>
  /// Determiens whether the method is a generic.
  /// </summary>
  [JsonProperty("Generic")]
  [DefaultValue(false)]
  public bool IsGeneric { get; set; }

  /// <summary>
  /// Name of the return type of the method, if it is generic.
  /// (Only appies for simple generics).
  /// </summary>
  [DefaultValue("")]
  public string ReturnGenericName { get; set; }

  /// <summary>
  /// Type constraints for your generic arguments. 
  /// </summary>
  [JsonProperty("GenericArgs")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public List<GenericArgPrototypeSlim> GenericArguments { get; set; }

  /// <summary>
  /// Ctor.
  /// </summary>
  public MethodPrototypeSlim()
  {
    // These defaults agree with the DefaultValue(true) attributes on the Include flags. Because
    // those properties use DefaultValueHandling.Ignore, JSON that omits them still yields a
    // prototype with both flags on.
    MemberType = MemberTypes.Method;
    // Parameters and GenericArguments start non-null, because the Matches overloads read their
    // counts without null checks on Parameters.
    Parameters = [];
    ReturnGenericName = string.Empty;
    GenericArguments = [];
    IncludeParameters = true;
    IncludeReturnType = true;
  }

  /// <summary>
  /// Defaultish Ctor.
  /// </summary>
  /// <param name="methodInfo"></param>
  public MethodPrototypeSlim(MethodInfo methodInfo) : this(methodInfo, null, true, true)
  {
  }

  /// <summary>
  /// Ctor.
  /// </summary>
  /// <param name="methodInfo">Method to prototype</param>
  /// <param name="aliasName">Custom name to reference method with</param>
  /// <param name="includeParams">Whether or not to include paramters in the method reference</param>
  /// <param name="includeReturnType">Whether or not to include the return type in the method reference</param>
  public MethodPrototypeSlim(
    MethodInfo methodInfo,
    string aliasName,
    bool includeParams,
    bool includeReturnType) : base(methodInfo)
  {
    Parameters = [];
    // The return type is stored as its built-in name, the same form the MemberInfo matcher
    // produces, so a prototype built from a MethodInfo matches that method.
    ReturnTypeName = BuiltinTypeHelper.GetBuiltinTypeName(methodInfo.ReturnType);
    IsReturnTypeSimple = methodInfo.ReturnType.IsSimple();
    IsGeneric = methodInfo.IsGenericMethod;
    // IsSimple starts from the return type and is cleared by the first non-simple parameter, after
    // which it stays false. Example: a simple return type with one simple and one non-simple
    // parameter ends with IsSimple false.
    IsSimple = IsReturnTypeSimple;
    IncludeParameters = includeParams;
    AliasName = aliasName;
    IncludeReturnType = includeReturnType;
    // When IncludeParameters is false, Parameters stays empty and IsSimple reflects the return
    // type alone. CreateDynamicMethod would then build a method with no parameters.
    if (IncludeParameters)
    {
      foreach (System.Reflection.ParameterInfo parameter in methodInfo.GetParameters())
      {
        ParamPrototypeSlim paramPrototypeSlim = new(parameter);
        Parameters.Add(paramPrototypeSlim);
        if (IsSimple)
          IsSimple = paramPrototypeSlim.IsSimple;
      }
    }
    // The generic fields are reset for every method, so a non-generic prototype carries an empty
    // name and an empty list. The generic checks in Matches treat that as equal to another empty
    // or null list.
    ReturnGenericName = string.Empty;
    GenericArguments = [];
    if (!IsGeneric)
      return;
    // For generic methods, the return type is also recorded in ReturnGenericName, taken from
    // ReturnParameter.ParameterType and passed through GetBuiltinTypeName.
    ReturnGenericName = BuiltinTypeHelper.GetBuiltinTypeName(methodInfo.ReturnParameter.ParameterType);
    // Generic arguments are added in the order GetGenericArguments returns them. The Matches
    // overload pairs them with the other prototype's arguments by index.
    foreach (System.Type genericArgument in methodInfo.GetGenericArguments())
      GenericArguments.Add(new GenericArgPrototypeSlim(genericArgument));
  }

  /// <summary>
  /// Gets a friendly version of possibly multiple methods.
  /// </summary>
  /// <returns></returns>
  public override string ToString() => Parameters.Count == 1 ? Name + " (1 param)" : $"{Name} ({Parameters.Count} params)";

  /// <summary>
  /// Gets a readable representation of what this prototype is prototyping.
  /// </summary>
  /// <returns></returns>
  public override string GetDescription()
  {
    // The description is built by concatenation. Example: parameters with type names X and Y named
    // a and b, plus return type name R, give "(X a, Y b): R". With no parameters it gives "(): R".
    string description = "(";
    bool isFirst = true;
    foreach (ParamPrototypeSlim parameter in Parameters)
    {
      if (!isFirst)
        description += ", ";
      isFirst = false;
      description = description + parameter.ParamTypeName + " " + parameter.Name;
    }
    return description + "): " + ReturnTypeName;
  }

  /// <summary>
  /// Required for our "Auto Name Generator" when we use VS Designer.
  /// If we don't do this, we get some default names that won't work at run-time.
  /// </summary>
  /// <returns></returns>
  public bool ShouldSerializeReturnGenericName() => IsGeneric;

  /// <summary>
  /// Required for our "Auto Name Generator" when we use VS Designer.
  /// If we don't do this, we get some default names that won't work at run-time.
  /// </summary>
  /// <returns></returns>
  public bool ShouldSerializeGenericArguments() => IsGeneric;

  /// <summary>
  /// Equality delegates to the prototype-to-prototype Matches overload, so a null y is never equal.
  /// </summary>
  bool IEqualityComparer<MethodPrototypeSlim>.Equals(MethodPrototypeSlim x, MethodPrototypeSlim y) => x.Matches(y);

  int IEqualityComparer<MethodPrototypeSlim>.GetHashCode(MethodPrototypeSlim obj)
  {
    // On the first call, the hash of Name plus the hash of ReturnTypeName is stored in mHashCode.
    // Later calls return that stored value while it is nonzero.
    if (mHashCode == 0)
    {
      mHashCode = obj.Name.GetHashCode();
      mHashCode += obj.ReturnTypeName.GetHashCode();
    }
    return mHashCode;
  }
}
