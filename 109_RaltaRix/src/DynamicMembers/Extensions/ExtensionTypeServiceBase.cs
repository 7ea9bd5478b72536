#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
#endregion Using Directives


namespace RaltaRix.DynamicMembers.Extensions
{
	/// <summary>
	/// Provides support to obtain extension type instances given a 'Managed' <see cref="IComponent"/>.
	/// </summary>
	public abstract class ExtensionTypeServiceBase
	{
		/// <summary>
		/// Abstract member that is called when this service is being asked to return Extensions so that
		/// derivatives can load whatever they choose here whenever this HostBase instance is used.
		/// </summary>
		protected abstract void EnsureExtensionsLoaded();


		/// <summary>
		/// <see cref="ExtendedComponentId"/> to <see cref="Type"/>.
		/// </summary>
		private readonly Dictionary<ComponentIdentity, Type> mExtensionTypeFromCompId = new Dictionary<ComponentIdentity, Type>();
		/// <summary>
		/// Type NAME (TypeExtended) to <see cref="Type"/>.
		/// </summary>
		private readonly Dictionary<string, Type> mExtensionTypeFromTypeName = new Dictionary<string, Type>();
		/// <summary>
		/// Shared between this type and it's derivatives for when THEY need to load extensions.
		/// </summary>
		private readonly ReaderWriterLock mLock = new ReaderWriterLock();


		/// <summary>
		/// Initializes a new instance of the <see cref="ExtensionTypeServiceBase"/> class.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		public ExtensionTypeServiceBase(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
		}


		/// <summary>
		/// Returns the Extension type that applies to the given component.
		/// </summary>
		public Type GetExtensionType(IComponent comp)
		{
			// Must run before the reader lock is taken, because loading goes through
			// TryLoadExtension, which asks for the writer lock. A thread holding a reader lock
			// cannot get the writer lock that way.
			EnsureExtensionsLoaded();

			if (comp == null)
			{
				throw new ArgumentNullException("comp");
			}


			// (1) Obtain ExtendedComponentId from the comp instance.
			ComponentIdentity extendedCID = ComponentIdentity.GetUniqueId(comp);

			// Identity lookup is the first and most specific match, so a component without an
			// identity is rejected rather than matched by type name alone.
			if (ComponentIdentity.IsNullOrEmpty(extendedCID))
			{
				throw new ApplicationException("ComponentId cannot be empty");
			}


			// Lookups share the reader lock and run concurrently, while loads and clears take the
			// writer lock and wait for them.
			mLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				Type resultExtType;

				// (2.1) Does mExtensionTypeFromCompId contain our ExtendedComponentId?
				//       If so, we're all set so just return that Type.
				if (mExtensionTypeFromCompId.TryGetValue(extendedCID, out resultExtType))
				{
					return resultExtType;
				}


				// (2.2) Not inside the above dictionary - we now need to query using
				//       type name, but we need to acquire our runtime type's Name
				//       first.
				string typeName = this.GetExtendedTypeName(comp);

				// TypeProxy gives an empty name and ComponentTypeInfo may give null. Either ends
				// the search here with null, and the base types are never walked.
				if (string.IsNullOrEmpty(typeName))
				{
					return null;
				}

				// (3.1) Is there an Extension capable of extending the control identified
				//       by it's simple typename?
				if (mExtensionTypeFromTypeName.TryGetValue(typeName, out resultExtType))
				{
					return resultExtType;
				}

				// (3.2) Simple Name Check!
				//       Our Extensions may have been defined using ONLY the simple name.
				string simpleName = this.GetSimpleTypeName(typeName);
				// A name without a comma is already simple, so this skips a second identical
				// lookup. Example: "Ns.Grid, GridAsm" tries "Ns.Grid" next.
				if (simpleName != typeName)
				{
					if (mExtensionTypeFromTypeName.TryGetValue(simpleName, out resultExtType))
					{
						return resultExtType;
					}
				}


				// (4) Didn't find it yet?  Let's move up our inheritance chain, shall we.
				Type currType = comp.GetType();
				// Starts at the base type, since the component's own name was tried above. Base
				// types are matched by their full friendly name only, never by the simple name.
				do
				{
					currType = currType.BaseType;
					typeName = (currType != null) ? currType.GetTypeResolutionFriendlyName() : null;
				} while (currType != null && !mExtensionTypeFromTypeName.TryGetValue(typeName, out resultExtType));


				// (5) ya think so?
				return resultExtType;
			}
			finally
			{
				mLock.ReleaseReaderLock();
			}
		}


		/// <summary>
		/// Clears all of the extensions currently loaded.
		/// </summary>
		protected void ClearExtensions()
		{
			mLock.AcquireWriterLock(Timeout.Infinite);
			try
			{
				mExtensionTypeFromCompId.Clear();
				mExtensionTypeFromTypeName.Clear();
			}
			finally
			{
				mLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Attempts to load and register the given <paramref name="type"/> as an Extension.
		/// </summary>
		/// <param name="type">A <see cref="Type"/> that MIGHT be an Extension.</param>
		/// <returns>True if the given <paramref name="type"/> was an Extension.</returns>
		protected bool TryLoadExtension(Type type)
		{
			// Types that are not IExtension are rejected before any lock is taken.
			if (!typeof(IExtension).IsAssignableFrom(type))
			{
				return false;
			}

			mLock.AcquireWriterLock(Timeout.Infinite);
			try
			{
				// Now see if this is an extension
				IList<ExtendComponentAttribute> mCompIdAttribs = type.GetAttributes<ExtendComponentAttribute>(true);
				// Only the first attribute counts. The first type registered for a key wins, and
				// later ones are only traced. A type registered by identity returns before its
				// type-name attribute is read, so it lands in at most one dictionary.
				if (mCompIdAttribs.Count > 0)
				{
					ComponentIdentity componentId = mCompIdAttribs[0].ComponentId;
					if (mExtensionTypeFromCompId.ContainsKey(componentId))
					{
						Diagnostic.TraceWarning(TraceCategory.EXTENSIONS, $"{nameof(ExtensionTypeServiceBase)}.{nameof(TryLoadExtension)}() - Extension '{type.FullName}' not loaded.  Extension for CompID: '{componentId}' already exists.");
					}
					else
					{
						mExtensionTypeFromCompId.Add(componentId, type);
						Diagnostic.TraceInfo(TraceCategory.EXTENSIONS, $"{nameof(ExtensionTypeServiceBase)}.{nameof(TryLoadExtension)}() - Extension '{type.FullName}' loaded for CompID: '{componentId}'.");
						return true;
					}
				}

				// Now see if this is an extension
				IList<ExtendTypeAttribute> mTypeNameAttribs = type.GetAttributes<ExtendTypeAttribute>(true);
				// Also reached when the identity key was already taken, so the type can still
				// register by type name.
				if (mTypeNameAttribs.Count > 0)
				{
					string typeName = mTypeNameAttribs[0].TypeExtended;
					if (mExtensionTypeFromTypeName.ContainsKey(typeName))
					{
						Diagnostic.TraceWarning(TraceCategory.EXTENSIONS, $"{nameof(ExtensionTypeServiceBase)}.{nameof(TryLoadExtension)}() - Extension '{type.FullName}' not loaded.  Extension for Type: '{typeName}' already exists.");
					}
					else
					{
						mExtensionTypeFromTypeName.Add(typeName, type);
						Diagnostic.TraceInfo(TraceCategory.EXTENSIONS, $"{nameof(ExtensionTypeServiceBase)}.{nameof(TryLoadExtension)}() - Extension '{type.FullName}' loaded for Type: '{typeName}'.");
						return true;
					}
				}
			}
			finally
			{
				mLock.ReleaseWriterLock();
			}

			// False when the type has neither attribute or every key it names is already taken.
			return false;
		}

		/// <summary>
		/// Returns the resolution FRIENDLY name of the runtime type represented by <see cref="comp"/>.  This name can be used for
		/// resolving Type Extensions.
		/// </summary>
		/// <param name="comp">The <see cref="IComponent"/> you are interested in.</param>
		/// <returns>The type resolution friendly name you can use to resolve this type instance.</returns>
		protected string GetExtendedTypeName(IComponent comp)
		{
			if (comp == null)
			{
				throw new ArgumentNullException("comp");
			}

			Type compType = comp.GetTypeFromInstance(false);

			// Ordinary components resolve by the friendly name of their type.
			if (!typeof(ICustomExtensible).IsAssignableFrom(compType))
			{
				return compType.GetTypeResolutionFriendlyName();
			}

			if (comp as TypeProxy != null)
			{
				// TypeProxies have an empty type name.
				return string.Empty;
			}

			// Metadata that is missing or not a string gives null, which GetExtensionType treats
			// as no name.
			ComponentTypeInfo ctInfo = comp as ComponentTypeInfo;
			if (ctInfo != null)
			{
				// This will allow us to resolve an override
				// to the ExtensibleTypeName property.  This
				// is necessary when the associated extension
				// type provides a 'mask' over multiple
				// runtime types.
				return ctInfo.GetExtendedMetaData("ExtensibleTypeName") as string;
			}

			// We AREN'T a TypeProxy, and we AREN'T a ComponentTypeInfo,
			// we MUST be of type IExtensible!  If we're not, we'll keep
			// on processing anyway, but throw ourselves some breadcrumbs
			// that we shouldn't get to this place.
			ICustomExtensible ce = comp as ICustomExtensible;
			// Empty here, like TypeProxy, means GetExtensionType returns null.
			if (ce == null)
			{
				Diagnostic.TraceError(TraceCategory.EXTENSIONS, $"Expected comp of type '{comp.GetType().FullName}' to implement {nameof(ICustomExtensible)}.  TypeFromInstance: '{compType.FullName}'");
				return string.Empty;
			}
			return ce.ExtensibleTypeName;
		}

		/// <summary>
		/// Returns the assembly & namespace qualified NAME of <see cref="fullTypeName"/> with any 'Assembly' information removed.
		/// </summary>
		/// <param name="fullTypeName">The name of the type you are interested in converting.</param>
		/// <returns>The type resolution friendly typename.</returns>
		protected string GetSimpleTypeName(string fullTypeName)
		{
			// Empty input throws the same as null.
			if (string.IsNullOrEmpty(fullTypeName))
			{
				throw new ArgumentNullException("fullTypeName");
			}

			string[] ns = fullTypeName.Split(",".ToCharArray());
			return ns[0];
		}
	}
}
