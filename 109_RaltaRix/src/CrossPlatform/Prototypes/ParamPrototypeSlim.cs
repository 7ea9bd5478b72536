/*
 * Records one parameter of a method or indexer in a JSON-serializable form: name, position,
 * built-in type name, direction flags, simplicity and generic details. The ParameterInfo
 * constructor derives the direction flags from whether the type is by-ref and from reflection's
 * IsOut and IsIn. It builds ParamTypeName the same way the MemberInfo matcher names parameter
 * types. The explicit IEqualityComparer members delegate to the Matches extension, which ignores
 * Name and Position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
#nullable disable

namespace RaltaRix.CrossPlatform.Prototypes;

/// <summary>
/// The prototype of a parameter.
/// </summary>
[Serializable]
[DebuggerDisplay("{GetType()} - {Name} - {Position}")]
public class ParamPrototypeSlim : IEqualityComparer<ParamPrototypeSlim>
{
  /// <summary>
  /// Holds the cached hash; zero means "not yet computed".
  /// </summary>
  private int mHashCode;

  /// <summary>
  /// The name of the parameter.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// The position, in params, of the parameter.
  /// </summary>
  [JsonProperty("Index")]
  public int Position { get; set; }

  /// <summary>
  /// The name of the parameter's type.
  /// </summary>
  [JsonProperty("Type")]
  public string ParamTypeName { get; set; }

  /// <summary>
  /// Determines whether the parmeter is an "In" parameter.
  /// </summary>
  [DefaultValue(false)]
  [JsonProperty("In")]
  public bool IsIn { get; set; }

  /// <summary>
  /// Determines whether the parameter is an "Out" parameter.
  /// </summary>
  [DefaultValue(false)]
  [JsonProperty("Out")]
  public bool IsOut { get; set; }

  /// <summary>
  /// Determines whether the parameter is a "ref" parameter.
  /// </summary>
  [DefaultValue(false)]
  [JsonProperty("Ref")]
  public bool IsRef { get; set; }

  /// <summary>
  /// Determines whether the parameter is a "simple" type.  A simple type is
  /// defined as: a type that is properly handled by a <see cref="T:System.ComponentModel.TypeConverter">TypeConverter</see>.
  /// for the purposes of creating methods that can be invoked via a RelayCommand.
  /// </summary>
  [DefaultValue(false)]
  [JsonProperty("Simple")]
  public bool IsSimple { get; set; }

  /// <summary>
  /// Determines whether the parameter is a generic type.
  /// </summary>
  [JsonProperty("Generic")]
  [DefaultValue(false)]
  public bool IsGeneric { get; set; }

  /// <summary>
  /// Name of the generic type, if applicable (ConstraintTypeNames will be the run-time type).
  /// </summary>
  public string GenericName { get; set; }

  /// <summary>
  /// Type constraints for your generic arguments. 
  /// </summary>
  [JsonProperty("GenericParams")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public List<GenericParamPrototypeSlim> GenericParameters { get; set; }

  /// <summary>
  /// Ctor.
  /// </summary>
  public ParamPrototypeSlim()
  {
    // The generic fields start non-null, because the Matches extension reads
    // GenericParameters.Count without a null check.
    GenericName = string.Empty;
    GenericParameters = [];
  }

  /// <summary>
  /// Defaultish Ctor.
  /// </summary>
  /// <param name="paramInfo"></param>
  public ParamPrototypeSlim(System.Reflection.ParameterInfo paramInfo)
  {
    if (paramInfo == null)
      throw new ArgumentNullException(nameof (paramInfo));
    Name = paramInfo.Name;
    Position = paramInfo.Position;
    // The type goes through GetFundamentalType(false) before naming, matching how the method
    // matcher names reflection parameter types.
    ParamTypeName = BuiltinTypeHelper.GetBuiltinTypeName(paramInfo.ParameterType.GetFundamentalType(false));
    // Only by-ref types can be out or ref. Example: "out int x" sets IsOut, while "ref int x" and
    // "in int x" both set IsRef.
    if (paramInfo.ParameterType.IsByRef)
    {
      if (paramInfo.IsOut)
        IsOut = true;
      else
        IsRef = true;
    }
    // Every parameter that is neither out nor ref counts as In. For by-ref parameters,
    // reflection's IsIn decides, so "in int x" ends with both IsRef and IsIn set.
    if (!IsOut && !IsRef)
      IsIn = true;
    else
      IsIn = paramInfo.IsIn;
    IsSimple = paramInfo.ParameterType.IsSimple();
    // IsGenericParameter is true only when the parameter's type is a type parameter such as T
    // itself, not a constructed type such as List<T>.
    IsGeneric = paramInfo.ParameterType.IsGenericParameter;
    GenericName = string.Empty;
    GenericParameters = [];
    if (!IsGeneric)
      return;
    // GenericName holds the type parameter's own name, for example "T".
    GenericName = paramInfo.ParameterType.Name;
    // Each entry receives a running index starting at 0, in the order GetGenericArguments returns
    // them.
    int index = 0;
    foreach (System.Type genericArgument in paramInfo.ParameterType.GetGenericArguments())
    {
      GenericParameters.Add(new GenericParamPrototypeSlim(genericArgument, index));
      ++index;
    }
  }

  /// <summary>
  /// Required for our "Auto Name Generator" when we use VS Designer.
  /// If we don't do this, we get some default names that won't work at run-time.
  /// </summary>
  /// <returns></returns>
  public bool ShouldSerializeGenericName() => IsGeneric;

  /// <summary>
  /// Required for our "Auto Name Generator" when we use VS Designer.
  /// If we don't do this, we get some default names that won't work at run-time.
  /// </summary>
  /// <returns></returns>
  public bool ShouldSerializeGenericParameters() => IsGeneric;

  /// <summary>
  /// Equality delegates to the Matches extension, so a null y is never equal, and Name and Position
  /// play no part.
  /// </summary>
  bool IEqualityComparer<ParamPrototypeSlim>.Equals(ParamPrototypeSlim x, ParamPrototypeSlim y) => x.Matches(y);

  int IEqualityComparer<ParamPrototypeSlim>.GetHashCode(ParamPrototypeSlim obj)
  {
    // On the first call, the hash of Name plus the hash of Position is stored and then reused
    // while it is nonzero.
    if (mHashCode == 0)
      mHashCode = obj.Name.GetHashCode() + obj.Position.GetHashCode();
    return mHashCode;
  }
}
