/*
 * Reads and writes the designer's extended properties, the ones marked with
 * ExtendedPropertyAttribute(true), on any IComponent through TypeDescriptor, with string constants
 * naming the common ones. GetValue first asks the component site's IExtendedPropertyCacheService
 * for a cached value, then falls back to the filtered property descriptors and stores the result,
 * or the caller's default when the property is absent, in that cache; SetValue writes through the
 * descriptor and refreshes the cache. The typed getters add shortcuts for cloned sites and
 * ComponentTypeInfo, and helpers build and recognise deprecated and placeholder unique ids by
 * their text.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
using System.Windows.Forms.Design;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Design
{
	/// <summary>
	/// Defines a bag of extended properties that get placed onto the ComponentModel's Properties collection.
	/// This provides a common set of read-only properties that have different implementations of
	/// the GetValue and SetValue methods.
	/// </summary>
	/// <seealso cref="ExtendedPropertyAttribute"/>
	public static class ExtendedProperty
	{
		/// <summary>
		/// Built on first use by FilterAttributes and reused for every lookup; the check and
		/// assignment are not locked, so concurrent first calls may each build an array and the
		/// last one assigned is kept.
		/// </summary>
		private static Attribute[] mFilterAttributes;

		/// <summary>
		/// The attributes used to filter the extended properties of a component.
		/// </summary>
		public static Attribute[] FilterAttributes
		{
			get
			{
				if (mFilterAttributes == null)
				{
					// TypeDescriptor keeps a property only when its ExtendedPropertyAttribute
					// matches this one, and the Equals override below compares just Extended, so
					// only properties tagged Extended = true pass.
					mFilterAttributes = new Attribute[] { new ExtendedPropertyAttribute(true) };
				}
				return mFilterAttributes;
			}
		}

		/// <summary>
		/// The Name of the extended property.  This property is Read/Write.
		/// </summary>
		public static readonly string Name = "Name";
		/// <summary>
		/// The full name of the property, should include the namespace.
		/// </summary>
		public static readonly string FullName = "FullName";
		/// <summary>
		/// The Id of a IDesignComponent.
		/// </summary>
		public static readonly string Id = "Id";
		/// <summary>
		/// The dependency resolution ID of the Component.  Combines the <see cref="System.Reflection.AssemblyName"/>,
		/// component namespace, and <see cref="Name"/> to uniquely identify a <see cref="RaltaRix.Design.IDesignComponent"/>
		/// within a Visual Studio solution.
		/// </summary>
		public static readonly string UniqueId = "UniqueId";
		/// <summary>
		/// Specifies the ConnectableScope of the design component.
		/// </summary>
		public static readonly string Scope = "Scope";
		/// <summary>
		/// Specifies whether the design component exposes sensitive data otherwise marked as secure at runtime.
		/// </summary>
		public static readonly string Sensitive = "Sensitive";

		/// <summary>
		/// Gets the value of the specified Property for the given <see cref="IComponent"/>.
		/// </summary>
		/// <param name="comp">The <see cref="IComponent"/> for which to get the named property's value.</param>
		/// <param name="propName">The name of the property whose value to get.</param>
		/// <param name="emptyValue">The value to return if the property is not found.</param>
		/// <returns>The value associated with the passed property on the passed <paramref name="comp"/>, or
		/// <paramref name="emptyValue"/> if the property is not found.</returns>
		public static object GetValue(IComponent comp, string propName, object emptyValue)
		{
			object value;
			// A cache hit returns at once; because misses also store emptyValue, a hit can return
			// the default an earlier caller passed rather than this caller's.
			if (TryGetCacheValue(comp, propName, out value) == true)
			{
				return value;
			}
			// Only properties passing FilterAttributes are seen, so an ordinary property with the
			// same name but no ExtendedPropertyAttribute(true) is not found.
			PropertyDescriptorCollection propColl = TypeDescriptor.GetProperties(comp, FilterAttributes);
			PropertyDescriptor prop = propColl[propName];
			// For a missing property the default is cached under that name and returned; for
			// example GetSensitive on a component with no Sensitive extended property caches and
			// returns false.
			if (prop == null)
			{
				SetCacheValue(comp, propName, emptyValue);
				return emptyValue;
			}
			value = prop.GetValue(comp);
			// Caching the read value lets later calls on the same site skip the TypeDescriptor
			// lookup.
			SetCacheValue(comp, propName, value);
			return value;
		}
		
		/// <summary>
		/// Sets the given property for the given <see cref="IComponent"/> to the passed <paramref name="value"/>.
		/// </summary>
		/// <param name="comp">The <see cref="IComponent"/> whose property's value to set.</param>
		/// <param name="propName">The name of the property to set.</param>
		/// <param name="value">The value to set for the property.</param>
		public static void SetValue(IComponent comp, string propName, object value)
		{
			// Uses the same filter as GetValue, so only extended properties can be written.
			PropertyDescriptorCollection propColl = TypeDescriptor.GetProperties(comp, FilterAttributes);
			PropertyDescriptor prop = propColl[propName];
			// With no matching descriptor nothing is written to the component, yet the value is
			// still cached below, so GetValue returns it for this component while the cache entry
			// lasts.
			if (prop != null)
			{
				prop.SetValue(comp, value);
			}
			SetCacheValue( comp, propName, value );
		}

		/// <summary>
		/// Get's the Id property value for the given <paramref name="comp"/>.
		/// </summary>
		/// <param name="comp">The <see cref="IComponent"/> for which to extract the <see cref="Id"/>
		/// ExtendedProperty.</param>
		/// <returns>>The Id of the passed <paramref name="comp"/></returns>
		public static ComponentIdentity GetId(IComponent comp)
		{
			// Components on a ClonedInstanceSite take their id from the site, bypassing both the
			// cache and the property lookup.
			if (comp.Site is ClonedInstanceSite)
				return ((ClonedInstanceSite)comp.Site).UniqueId;

			// Yields ComponentIdentity.Empty when no Id property exists; the as-cast gives null if
			// the property holds something other than a ComponentIdentity.
			return GetValue(comp, ExtendedProperty.Id, ComponentIdentity.Empty) as ComponentIdentity;
		}

		/// <summary>
		/// Gets the <see cref="ConnectableScope"/> extended property for then given component.
		/// </summary>
		/// <param name="comp">The component on which to get the extended property.</param>
		/// <returns>The value of the Scope extended property.  If the extended property is not set,
		/// <see cref="ConnectableScope.Global"/> is returned.</returns>
		public static ConnectableScope GetScope (IComponent comp)
		{
			// ComponentTypeInfo carries its own Scope, so it skips the extended property lookup.
			if (comp is ComponentTypeInfo)
				return ((ComponentTypeInfo) comp).Scope;

			// ConnectableScope.Global is the default when no Scope property exists; the stored
			// value is unboxed directly to ConnectableScope.
			return (ConnectableScope) GetValue (comp, ExtendedProperty.Scope, ConnectableScope.Global);
		}

		/// <summary>
		/// Gets the <see cref="UniqueId"/> extended property for then given component.
		/// </summary>
		/// <param name="comp">The component on which to get the extended property.</param>
		/// <returns>The value of the UniqueId extended property.  If the extended property is not set,
		/// <see cref="ComponentIdentity.Empty"/> is returned.</returns>
		public static ComponentIdentity GetUniqueId(IComponent comp)
		{
			// Unlike GetId, this reads the UniqueId property and has no cloned-site shortcut.
			return GetValue( comp, UniqueId, ComponentIdentity.Empty ) as ComponentIdentity;
		}

		/// <summary>
		/// Builds the deprecated form of the given unique id.
		/// </summary>
		/// <param name="uniqueId">The current uniqueId.</param>
		/// <param name="deprecatedUniqueId">The deprecated uniqueId, built from the parent id and the part of the
		/// child id that follows the first '-'.</param>
		/// <returns>True if a deprecated uniqueId could be built.</returns>
		public static bool GetDeprecatedUniqueId(ComponentIdentity uniqueId, out ComponentIdentity deprecatedUniqueId)
		{
			// A null or empty id is a caller error and throws before the out value is assigned.
			if (ComponentIdentity.IsNullOrEmpty(uniqueId))
				throw new ArgumentNullException("uniqueId");

			deprecatedUniqueId = null;

			// Without a child id there is nothing to derive from, so false is returned with a null
			// out value.
			if (ComponentIdentity.IsNullOrEmpty(uniqueId.ChildId))
				return false;

			string uid = uniqueId.ChildId.ToString();
			var index = uid.IndexOf('-');
			// No dash, or a dash as the last character, leaves no suffix and returns false; for a
			// child id "a-b-c" the index is 1 and the suffix below is "b-c".
			if (index == -1 || index == uid.Length - 1)
				return false;

			var startIndex = index + 1;
			var posfix = uid.Substring(startIndex, uid.Length - startIndex);

			// The result is the parent id, a backslash, "Deprecated-" and the suffix; parent "P"
			// with suffix "b-c" gives "P\Deprecated-b-c", which IsDeprecatedUniqueId recognises
			// because it contains "Deprecated".
			deprecatedUniqueId = new ComponentIdentity(string.Format(@"{0}\Deprecated-{1}", uniqueId.ParentId, posfix));
			return true;
		}

		/// <summary>
		/// Gets the Sensitive extended property for the given component.
		/// </summary>
		public static bool GetSensitive(IComponent comp)
		{
			// Defaults to false when no Sensitive property exists; the unboxing cast expects the
			// stored value to be a bool.
			return (bool)GetValue(comp, ExtendedProperty.Sensitive, false);
		}

		/// <summary>
		/// Determines whether the passed string is a deprecated ComponentIdentity.
		/// </summary>
		/// <param name="uniqueId">The string to check for deprecated status.</param>
		public static bool IsDeprecatedUniqueId(ComponentIdentity uniqueId)
		{
			if (ComponentIdentity.IsNullOrEmpty(uniqueId))
				return false;

			// A case-insensitive substring test over the id's whole string form, so the word
			// anywhere in the parent or child part marks it deprecated.
			return uniqueId.ToString().ContainsIgnoreCase("Deprecated");
		}

		/// <summary>
		/// Same test as IsDeprecatedUniqueId but for the word "Placeholder"; null or empty ids
		/// return false rather than throwing.
		/// </summary>
		public static bool IsPlaceholderUniqueId(ComponentIdentity uniqueId)
		{
			if (ComponentIdentity.IsNullOrEmpty(uniqueId))
				return false;

			return uniqueId.ToString().ContainsIgnoreCase("Placeholder");
		}

		/// <summary>
		/// A null component, an unsited component or a site without the cache service all give
		/// false with a null value, which sends GetValue on to the descriptor lookup.
		/// </summary>
		private static bool TryGetCacheValue(IComponent comp, string propertyName, out object value)
		{
			if (comp == null)
			{
				value = null;
				return false;
			}

			var service = comp.Site?.GetService<IExtendedPropertyCacheService>(false);
			if( service == null )
			{
				value = null;
				return false;
			}

			return service.TryGetValue( comp, propertyName, out value );
		}

		/// <summary>
		/// Write counterpart of TryGetCacheValue; without a component, site or cache service the
		/// value is simply not cached.
		/// </summary>
		private static void SetCacheValue( IComponent comp, string propertyName, object value )
		{
			if( comp == null )
				return;

			var service = comp.Site?.GetService<IExtendedPropertyCacheService>(false);
			if( service == null )
				return;

			service.SetValue( comp, propertyName, value );
		}
	}

	/// <summary>
	/// Defines metadata about a property to determine whether it should be extended onto the
	/// <see cref="RaltaRix.Design.IDesignComponent"/> instance.
	/// </summary>
	/// <seealso cref="RaltaRix.Design.ExtendedProperty"/>
	[AttributeUsage( AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
	public class ExtendedPropertyAttribute : Attribute
	{
		/// <summary>
		/// Indicates whether the property designated with this attribute should be extended
		/// onto the DesignComponent.
		/// </summary>
		public readonly bool Extended;

		/// <summary>
		/// The default <see cref="ExtendedPropertyAttribute" /> value.
		/// </summary>
		public static ExtendedPropertyAttribute Default = new ExtendedPropertyAttribute( false );

		/// <summary>
		/// Initialize a new instance of <see cref="ExtendedPropertyAttribute"/>.
		/// </summary>
		/// <param name="extended">Flag indicating whether the property should be extended.</param>
		public ExtendedPropertyAttribute( bool extended )
		{
			// Extended is the only state and drives both the property filter and equality.
			Extended = extended;
		}

		/// <summary>
		/// Initialize a new instance of <see cref="ExtendedPropertyAttribute"/> that is not extended.
		/// </summary>
		public ExtendedPropertyAttribute()
			: this( false )
		{
		}

		/// <summary>
		/// Indiates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="obj">An object.</param>
		/// <returns>True if <paramref name="obj"/> and this instance are equal.</returns>
		public override bool Equals(object obj)
		{
			// Any two instances with the same Extended flag are equal, which is what lets
			// FilterAttributes match properties tagged [ExtendedPropertyAttribute(true)].
			ExtendedPropertyAttribute attr = obj as ExtendedPropertyAttribute;
			if (attr == null)
				return false;
			return attr.Extended == Extended;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms 
		/// and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
