/*
 * A serializable, JSON-friendly description of a .NET type: its name, base type name, kind flags,
 * generic parameters, and property, method and event prototypes. It is built either empty, for
 * deserialization, or from a Type by reflection, in which case MemberPrototypeHelper supplies the
 * members and they are split into lists by kind. Members joins those lists back together lazily.
 * The ShouldSerialize methods leave the base name and generic parameters out of the output when
 * they say nothing. The class also acts as an equality comparer over prototypes, hashing by Name.
 */
namespace RaltaRix.CrossPlatform.Prototypes;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;
using TypeExtensions = RaltaRix.Utils.Extensions.TypeExtensions;

[Serializable]
[DebuggerDisplay("{GetType()} - {Name}")]
public class TypePrototypeSlim : IEqualityComparer<TypePrototypeSlim>
{
	#region mMembers

	// Private Members
	private List<MemberPrototypeSlim> mMembers;

	#endregion

	#region Properties

	// Data Properties.
	public string Name { get; set; }

	/// <summary>
	/// Left null for interfaces and for types whose base is missing or is object. For example, a
	/// plain class with no declared base gets no BaseName, and ShouldSerializeBaseName then omits
	/// it.
	/// </summary>
	public string BaseName { get; set; }

	/// <summary>
	/// Short JSON names. DefaultValue(false) lets Json.NET skip false flags when the serializer is
	/// set to ignore default values.
	/// </summary>
	[JsonProperty("Class")]
	[DefaultValue(false)]
	public bool IsClass { get; set; }

	[JsonProperty("Enum")]
	[DefaultValue(false)]
	public bool IsEnum { get; set; }

	[JsonProperty("Struct")]
	[DefaultValue(false)]
	public bool IsStruct { get; set; }

	[JsonProperty("Interface")]
	[DefaultValue(false)]
	public bool IsInterface { get; set; }

	[JsonProperty("Array")]
	[DefaultValue(false)]
	public bool IsArray { get; set; }

	[JsonProperty("Abstract")]
	[DefaultValue(false)]
	public bool IsAbstract { get; set; }

	[JsonProperty("Generic")]
	[DefaultValue(false)]
	public bool IsGeneric { get; set; }

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[JsonProperty("GenericParams")]
	public List<GenericParamPrototypeSlim> GenericParameters { get; set; }

	#endregion

	#region MemberPrototypes

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public List<PropertyPrototypeSlim> Properties { get; set; }

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public List<MethodPrototypeSlim> Methods { get; set; }

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public List<EventPrototypeSlim> Events { get; set; }

	/// <summary>
	/// Built on first read as properties, then methods, then events, and cached, so later edits to
	/// those lists do not appear here. After the Type constructor it is the helper's list as
	/// returned.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[JsonIgnore]
	public List<MemberPrototypeSlim> Members
	{
		get
		{
			if (mMembers == null)
			{
				mMembers = new List<MemberPrototypeSlim>(20);
				Properties.ForEach(p => mMembers.Add(p));
				Methods.ForEach(m => mMembers.Add(m));
				Events.ForEach(e => mMembers.Add(e));
			}

			return mMembers;
		}
	}

	#endregion

	#region Constructor

	// Construction
	public TypePrototypeSlim()
	{
		// Non-null lists, so Members and serialization work on a freshly deserialized instance.
		Properties = new List<PropertyPrototypeSlim>();
		Methods = new List<MethodPrototypeSlim>();
		Events = new List<EventPrototypeSlim>();
		GenericParameters = new List<GenericParamPrototypeSlim>();
	}

	public TypePrototypeSlim(Type type) : this(type, false)
	{
	}

	/// <summary>
	/// includeDuplicateProps is passed straight to MemberPrototypeHelper.
	/// </summary>
	public TypePrototypeSlim(Type type, bool includeDuplicateProps)
	{
		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}

		Name = type.GetTypeResolutionFriendlyName();
		if (!type.IsInterface)
		{
			if (type.BaseType != null && type.BaseType != typeof(object))
			{
				BaseName = type.BaseType.GetTypeResolutionFriendlyName();
			}
		}

		// Type.IsClass is true for arrays, so they are excluded here: int[] gives IsClass false
		// and IsArray true.
		IsClass = type.IsClass && !type.IsArray; // bug #146836 - compensate for .Net bug
		IsEnum = type.IsEnum;
		IsStruct = type.IsStruct();
		IsInterface = type.IsInterface;
		IsArray = type.IsArray;
		IsAbstract = type.IsAbstract;
		IsGeneric = type.IsGenericType;
		GenericParameters = new List<GenericParamPrototypeSlim>();
		if (IsGeneric)
		{
			// Each argument records its position, so Dictionary<string,int> gives (string, 0) then
			// (int, 1).
			var i = 0;
			foreach (var genericArg in type.GetGenericArguments())
			{
				GenericParameters.Add(new GenericParamPrototypeSlim(genericArg, i));
				i++;
			}
		}

		mMembers = MemberPrototypeHelper.GetPrototypes(type, true, true, true, includeDuplicateProps);

		// The combined list is split by kind; members of any other kind remain only in Members.
		Properties = mMembers.OfType<PropertyPrototypeSlim>().ToList();
		Methods = mMembers.OfType<MethodPrototypeSlim>().ToList();
		Events = mMembers.OfType<EventPrototypeSlim>().ToList();
	}

	#endregion Constructor

	#region Public Methods

	/// <summary>
	/// Json.NET calls ShouldSerialize methods by naming convention to decide whether to write the
	/// property.
	/// </summary>
	public bool ShouldSerializeBaseName()
	{
		return !string.IsNullOrEmpty(BaseName);
	}
	/// <summary>
	/// Non-generic types leave out GenericParams entirely, even though the list is always present.
	/// </summary>
	public bool ShouldSerializeGenericParameters()
	{
		return IsGeneric;
	}

	/// <summary>
	/// Determines whether the specified objects are equal.
	/// </summary>
	/// <param name="x">The first object of type <paramref name="T"/> to compare.</param>
	/// <param name="y">The second object of type <paramref name="T"/> to compare.</param>
	/// <returns>true if the specified objects are equal; otherwise, false.</returns>
	bool IEqualityComparer<TypePrototypeSlim>.Equals(TypePrototypeSlim x, TypePrototypeSlim y)
	{
		return MemberPrototypeSlimExtension.Matches(x, y);
	}

	int IEqualityComparer<TypePrototypeSlim>.GetHashCode(TypePrototypeSlim obj)
	{
		// Hashes by Name only, so prototypes with the same name fall into the same bucket and
		// Matches decides equality.
		return obj.Name.GetHashCode();
	}

	#endregion Public Methods
}
