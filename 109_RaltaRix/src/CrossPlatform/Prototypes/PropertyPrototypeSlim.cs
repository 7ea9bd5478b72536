/*
 * Records a property for serialization and matching. It holds the name, built-in type name,
 * readability, writability, simplicity and any indexer parameters. The PropertyInfo constructors
 * fill these from reflection, and one of them can mark a writable property read-only. The Matches
 * extensions compare only the name and the type name. The explicit IEqualityComparer members
 * delegate equality to those same overloads.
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
/// The prototype of a property.
/// </summary>
[Serializable]
public class PropertyPrototypeSlim : MemberPrototypeSlim, IEqualityComparer<PropertyPrototypeSlim>
{
  /// <summary>
  /// Holds the cached hash; zero means "not yet computed".
  /// </summary>
  private int mHashCode;

  /// <summary>
  /// The type name of the property.
  /// </summary>
  [JsonProperty("Type")]
  public string TypeName { get; set; }

  /// <summary>
  /// Determines whether the property can be read.
  /// </summary>
  [JsonProperty("Read")]
  [DefaultValue(true)]
  public bool CanRead { get; set; }

  /// <summary>
  /// Determines whether the property can be written to.
  /// </summary>
  [JsonProperty("Write")]
  [DefaultValue(true)]
  public bool CanWrite { get; set; }

  /// <summary>
  /// Determines whether the param is a "simple" type.  A simple type is
  /// defined as: a type that is properly handled by a <see cref="T:System.ComponentModel.TypeConverter">TypeConverter</see>.
  /// for the purposes of creating methods that can be invoked via a RelayCommand.
  /// </summary>
  [JsonProperty("Simple")]
  [DefaultValue(false)]
  public bool IsSimple { get; set; }

  /// <summary>
  /// Determines whether the property is an indexer.
  /// </summary>
  [JsonProperty("Indexer")]
  [DefaultValue(false)]
  public bool IsIndexer { get; set; }

  /// <summary>
  /// Collection of parameters for an indexer.
  /// </summary>
  [JsonProperty("Params")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public List<ParamPrototypeSlim> Parameters { get; set; }

  /// <summary>
  /// Ctor.
  /// </summary>
  public PropertyPrototypeSlim()
  {
    // Read and write both default to true, agreeing with the DefaultValue(true) attributes on
    // CanRead and CanWrite. Parameters is left unset here.
    MemberType = MemberTypes.Property;
    CanRead = true;
    CanWrite = true;
  }

  /// <summary>
  /// Defaultish Ctor.
  /// </summary>
  /// <param name="propInfo"></param>
  public PropertyPrototypeSlim(PropertyInfo propInfo) : this(propInfo, !propInfo.CanWrite)
  {
  }

  /// <summary>
  /// Ctor.
  /// </summary>
  public PropertyPrototypeSlim(PropertyInfo propInfo, bool readOnly) : base(propInfo)
  {
    // The type is stored as its built-in name, the same form the MemberInfo matcher compares
    // against.
    TypeName = BuiltinTypeHelper.GetBuiltinTypeName(propInfo.PropertyType);
    CanRead = propInfo.CanRead;
    // CanWrite comes from readOnly, not from reflection. The one-argument constructor passes
    // !propInfo.CanWrite, so there it mirrors the property. A caller passing readOnly as true
    // marks a writable property read-only, and passing false sets CanWrite even for a property
    // with no setter.
    CanWrite = !readOnly;
    IsSimple = propInfo.PropertyType.IsSimple();
    Parameters = [];
    // Index parameters are recorded in declaration order. An ordinary property has none, which
    // leaves the list empty.
    foreach (System.Reflection.ParameterInfo indexParameter in propInfo.GetIndexParameters())
      Parameters.Add(new ParamPrototypeSlim(indexParameter));
    // IsIndexer is derived from the recorded index parameters. It also decides whether Parameters
    // is serialized, through ShouldSerializeParameters.
    IsIndexer = Parameters.Count > 0;
  }

  /// <summary>
  /// Gets a friendly name for the property that this prototype is prototyping.
  /// </summary>
  /// <returns></returns>
  public override string ToString() => Name;

  /// <summary>
  /// Gets a description of the property that this prototype is prototyping.
  /// </summary>
  /// <returns></returns>
  public override string GetDescription() => "Type: " + TypeName;

  /// <summary>
  /// Required for our "Auto Name Generator" when we use VS Designer.
  /// If we don't do this, we get some default names that won't work at run-time.
  /// </summary>
  /// <returns></returns>
  public bool ShouldSerializeParameters() => IsIndexer;

  /// <summary>
  /// Equality delegates to the Matches extension: the name and type name must agree, and a null y
  /// is never equal.
  /// </summary>
  bool IEqualityComparer<PropertyPrototypeSlim>.Equals(PropertyPrototypeSlim x, PropertyPrototypeSlim y) => x.Matches(y);

  int IEqualityComparer<PropertyPrototypeSlim>.GetHashCode(PropertyPrototypeSlim obj)
  {
    // On the first call, the hash of Name plus the hash of TypeName is stored and then reused
    // while it is nonzero.
    if (mHashCode == 0)
      mHashCode = obj.Name.GetHashCode() + obj.TypeName.GetHashCode();
    return mHashCode;
  }
}
