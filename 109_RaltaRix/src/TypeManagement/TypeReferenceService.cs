/*
 * Tracks which dynamically generated assemblies each design component references, and returns
 * those assemblies to callers at design time and run time. At design time, AddReference and
 * RemoveReference edit the design component's reference collections and raise a component-changed
 * notification. Removed assembly files are queued in mCleanupList under the design component's id;
 * they are deleted when that designer is saved, or forgotten if its changes are discarded.
 * Assemblies passed to AddReference are kept in mAssemblyList, so GetAssembly can return them
 * without going through the type resolution service. RegenerateAssembly decides whether an
 * assembly must be rebuilt, using AssembliesCurrent at design time and the file's presence
 * otherwise. Dispose undoes the event subscriptions made in the constructor.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using RaltaRix.Diagnostics;
using RaltaRix.Design;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Reflection;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.TypeManagement
{
	/// <summary>
	/// Type reference service for design and run-time environments.
	/// </summary>
	public partial class TypeReferenceService : ITypeReferenceService, IDisposable
	{
		#region Constants

		private const string NOT_SUPPORTED_MODE = "This operation is supported at design time only.";
		private const string NO_DYNAMIC_REFERENCES = "Design component {0} dynamic references collection is not set.";

		#endregion

		#region State

		// State
		private IServiceProvider mServiceProvider;
		/// <summary>
		/// True when an IDesignerShell service exists. Reference editing only works when it is
		/// true, and it changes how RegenerateAssembly decides.
		/// </summary>
		private bool mDesignEnvironment;
		/// <summary>
		/// Set by callers. In the design environment outside build mode, RegenerateAssembly returns
		/// the opposite of this flag for every id.
		/// </summary>
		private bool mAssembliesCurrent;

		// Cleanup list
		private Dictionary<ComponentIdentity, List<string>> mCleanupList = new Dictionary<ComponentIdentity, List<string>>();
		/// <summary>
		/// Keyed by assembly simple name, which is the component identity string when no explicit
		/// id is given. A later addition under the same name replaces the earlier one.
		/// </summary>
		private Dictionary<string, Assembly> mAssemblyList = new Dictionary<string, Assembly>(10);
		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeReferenceService"/> class.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		public TypeReferenceService(IServiceProvider serviceProvider )
		{
			if (serviceProvider == null)
				throw new ArgumentNullException( "serviceProvider" );

			// Cache service provider
			mServiceProvider = serviceProvider;

			
			// The design-time flag is decided once, from whether a designer shell is present, and
			// is not re-evaluated later.
			mDesignEnvironment = serviceProvider.GetService<IDesignerShell>(false) != null;
			
			IExtendedDesignerEventService dsvc = mServiceProvider.GetService(typeof( IExtendedDesignerEventService )) as IExtendedDesignerEventService;
			if (dsvc != null)
			{
				// Saving a designer deletes the files queued for it; discarding its changes drops
				// the queue without deleting anything.
				dsvc.DesignerSaved += new DesignerEventExHandler( designerEventService_DesignerSaved );
				dsvc.DesignerChangesDiscarded += new DesignerEventHandler( designerEventService_DesignerChangesDiscarded );
			}

			IComponentChangeService cfsvc = mServiceProvider.GetService(typeof( IComponentChangeService )) as IComponentChangeService;
			if (cfsvc != null)
			{
				// Removing a component from the design surface also removes its dynamic assembly
				// reference and queues its file for cleanup.
				cfsvc.ComponentRemoved += new ComponentEventHandler( componentChangeService_ComponentRemoved );
			}
		}

		
		#endregion

		#region Disposal
		/// <summary>
		/// Makes a second Dispose a no-op.
		/// </summary>
		private bool mDisposed;		// Disposal state
		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!mDisposed)
			{
				if (disposing)
				{
					if (mServiceProvider != null)
					{
						IComponentChangeService cfsvc = mServiceProvider.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
						if (cfsvc != null)
						{
							// Unsubscribing with a new delegate works because delegates compare
							// equal when their target and method match.
							cfsvc.ComponentRemoved -= new ComponentEventHandler( componentChangeService_ComponentRemoved );
						}

						IExtendedDesignerEventService dsvc = mServiceProvider.GetService(typeof(IExtendedDesignerEventService)) as IExtendedDesignerEventService;
						if (dsvc != null)
						{
							dsvc.DesignerSaved -= new DesignerEventExHandler( designerEventService_DesignerSaved );
							dsvc.DesignerChangesDiscarded -= new DesignerEventHandler( designerEventService_DesignerChangesDiscarded );
						}

						mServiceProvider = null;
					}

					if (mAssemblyList != null)
					{
						mAssemblyList.Clear();
						mAssemblyList = null;
					}
				}
				mDisposed = true;
			}
		}
		#endregion

		#region Private methods

		private void componentChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
			RemoveReference( e.Component );
		}

		private ComponentIdentity GetComponentId( IComponent component, bool throwException )
		{
			if (component == null)
				throw new ArgumentNullException( "component" );
			// An id equal to ComponentIdentity.Empty is returned as is when throwException is
			// false; RegenerateAssembly tests for it itself.
			ComponentIdentity id = ExtendedProperty.GetId( component );
			if (id == ComponentIdentity.Empty)
			{
				// Ignore null-id components only if it is indicated
				if (throwException)
					throw new NullReferenceException( string.Format( "Component {0} doesn't have Id property.", component ) );
			}

			return id;
		}

		private IDesignComponent GetDesignComponent( IComponent component, bool ignoreComponentTypeInfo )
		{
			// A ComponentTypeInfo component and an unsited component have no design component to
			// edit, and callers treat null as nothing to do.
			if (component is ComponentTypeInfo)
				return null;

			if (component.Site == null)
				return null;

			IDesignComponent designComponent = HierarchyHelper.GetDesignComponentForInstance( component );
			if (designComponent == null)
			{
				// A sited component without a design component is a hard error, unlike the cases
				// that return null.
				throw new Exception( string.Format( "Design component reference is not available for component {0}", component ) );
			}

			// With ignoreComponentTypeInfo the edit methods skip components whose design component
			// is a ComponentTypeInfo; GetAssembly passes false and still resolves them.
			if (ignoreComponentTypeInfo && designComponent is ComponentTypeInfo)
				return null;

			// This situation can occur when code is regenerated in several components in a row.
			IDesignerHost host = component.Site.GetService( typeof( IDesignerHost ) ) as IDesignerHost;
			// Returning null here makes AddReference and RemoveReference skip the change silently.
			if (host != null && host.RootComponent == null)
				return null;

			return designComponent;
		}

		private IDynamicAssemblyReferences GetDesignComponentReferences( IComponent component, bool ignoreComponentTypeInfo)
		{
			IDesignComponent designComponent = GetDesignComponent( component, ignoreComponentTypeInfo );
			if (designComponent == null)
				return null;
			IDynamicAssemblyReferences references = designComponent.DynamicAssemblyReferences;
			if (references == null)
			{
				// This is only a warning: the caller receives null and returns without changes.
				Diagnostic.TraceWarning( TraceCategory.TYPE_REFERENCE_SERVICE, string.Format( NO_DYNAMIC_REFERENCES, designComponent.Name ) );
			}

			return references;
		}

		private AssemblyName GetAssemblyName( IComponent component, string id )
		{
			AssemblyName assemblyName;
			
			// Without an explicit id, the assembly name is the component's identity string, and a
			// component without identity throws here.
			if (id == null)
			{
				// Retrieve unique Id of a component.
				ComponentIdentity identity = GetComponentId( component, true);

				assemblyName = new AssemblyName( identity.ToString() );
			}
			else
			{
				assemblyName = new AssemblyName( id );
			}

			return assemblyName;
		}

		private void designerEventService_DesignerSaved( object sender, DesignerEventExArgs e)
		{
			// Get design component
			IDesignComponent designComponent = e.Designer.RootComponent as IDesignComponent;
			if (designComponent == null)
				return;
			// Only files queued under this design component's id are deleted.
			ComponentIdentity id = designComponent.UniqueId;

			// Verify this component is in our cleanup list.
			if (!mCleanupList.ContainsKey( id ))
				return;

			// Get the cleanup list
			List<string> cleanupList = mCleanupList[ id ];

			// Get file system service
			IFileManagementService service = mServiceProvider.GetService(typeof( IFileManagementService )) as IFileManagementService;
			if (service == null)
			{
				// Throwing here leaves the queue in place, so a later save of the same designer
				// tries the deletes again.
				throw new ServiceNotAvailableException( typeof( IFileManagementService ) );
			}

			// Remove orphaned dynamic assemblies

			foreach( string path in cleanupList )
			{
				service.DeleteFile( path );
			}

			// The entry is removed only after every delete has returned; an exception from
			// DeleteFile leaves the whole list queued.
			mCleanupList.Remove( id );
		}

		private void designerEventService_DesignerChangesDiscarded( object sender, DesignerEventArgs e)
		{
			// Get design component
			IDesignComponent designComponent = e.Designer.RootComponent as IDesignComponent;
			if (designComponent == null)
				return;
			ComponentIdentity id = designComponent.UniqueId;

			if (mCleanupList.ContainsKey( id ))
				mCleanupList.Remove( id );
		}

		private void AddReference(IComponent component, string id, string typeName, Assembly assembly )
		{
			// Outside the design environment the call only traces a warning and changes nothing.
			if (!mDesignEnvironment)
			{
				Diagnostic.TraceWarning( TraceCategory.TYPE_REFERENCE_SERVICE, NOT_SUPPORTED_MODE );
				return;
			}
			if (component == null)
				throw new ArgumentNullException( "component" );

			// Get design component references
			IDynamicAssemblyReferences references = GetDesignComponentReferences( component, true );
			// Null covers unsited components, skipped ComponentTypeInfo cases and design
			// components without a dynamic references collection.
			if (references == null)
				return;

			AssemblyName assemblyName = GetAssemblyName( component, id );
			if (!references.Contains(assemblyName))
			{
				// The first call for an assembly name registers the reference; a repeat call for
				// the same name refreshes its id and type name.
				references.Add( assemblyName, id, typeName );
			}
			else
			{
				// Type name was regenerated
				references.Update( assemblyName, id, typeName );
			}

			// If the assembly that we generated code is not available - store it
			if (assembly != null)
			{
				// Removing first keeps Dictionary.Add from throwing when an assembly of the same
				// name is registered again.
				if (mAssemblyList.ContainsKey( assemblyName.Name ))
					mAssemblyList.Remove(assemblyName.Name);

				mAssemblyList.Add( assemblyName.Name, assembly );
			}

			// Site is non-null here, because GetDesignComponent returns null for unsited
			// components. OnComponentChanged raises ComponentChanged so the designer sees the
			// reference change.
			IComponentChangeService cfsvc = component.Site.GetService(typeof( IComponentChangeService )) as IComponentChangeService;
			if (cfsvc != null)
			{
				cfsvc.OnComponentChanged( component, null, null, null );
			}

		}

		private bool InternalRegenerateAssembly( string id, bool buildMode )
		{
			// In the design environment outside build mode the id is not checked at all; the
			// answer depends only on AssembliesCurrent.
			if (!buildMode && mDesignEnvironment)
			{
				if (this.mAssembliesCurrent)
					return false;
				return true;
			}

			if (string.IsNullOrEmpty(id))
				throw new ArgumentNullException( "id" );

			string fileName = GetAssemblyFileName( id );
			if (string.IsNullOrEmpty(fileName))
				return false;
			// Otherwise the decision rests on the file: an existing dll in the dynamic assembly
			// folder is never rebuilt, and a missing one always is.
			if (File.Exists( fileName ))
			{
				return false; // never regenerate
			}

			// Always regenerate if assembly doesn't exist
			return true;
		}


		#endregion

		#region ITypeReferenceService Members

		/// <summary>
		/// Gets a value indicating whether design environment is available.
		/// </summary>
		/// <value>The design environment.</value>
		public bool DesignEnvironment
		{
			get { return mDesignEnvironment; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether assemblies are current
		/// </summary>
		/// <value><c>true</c> if assemblies are current; otherwise, <c>false</c>.</value>
		public bool AssembliesCurrent
		{
			get { return mAssembliesCurrent; }
			set	{ mAssembliesCurrent = value; }
		}

		/// <summary>
		/// Determines whether assembly is up-to-date for a specified component.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <returns>true if need to regenerate assembly; otherwise, false.</returns>
		public bool RegenerateAssembly( IComponent component )
		{
			ComponentIdentity id = GetComponentId( component, false );
			// A component without identity has no assembly file to check, so it is always reported
			// as needing regeneration.
			if (ComponentIdentity.IsNullOrEmpty(id))
				return true;

			// Build mode comes only from a ComponentSite; any other site counts as not building.
			var buildMode = component.Site is ComponentSite && ((ComponentSite) component.Site).BuildMode;
			return InternalRegenerateAssembly( id.ToString(), buildMode );
		}

		/// <summary>
		/// Determines whether assembly is up-to-date with a specified identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>true if need to regenerate assembly; otherwise, false.</returns>
		public bool RegenerateAssembly( string id )
		{
			// This overload never uses build mode, so in the design environment its answer depends
			// solely on AssembliesCurrent.
			return InternalRegenerateAssembly( id, false );
		}

		/// <summary>
		/// Get an assembly file name from component.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <returns>The assembly file name.</returns>
		public string GetAssemblyFileName( IComponent component )
		{
			// Retrieve unique Id of a component.
			ComponentIdentity id = GetComponentId( component, true);
			// Throws for a component without identity, because GetComponentId is called with
			// throwException set.
			return GetAssemblyFileName( id.ToString() );
		}

		/// <summary>
		/// Get the file name of the dynamic assembly with the specified identifier.
		/// </summary>
		/// <param name="id">The identifier (the assembly's name).</param>
		/// <returns>The assembly file name in the dynamic assemblies folder, or null without an identifier.</returns>
		public string GetAssemblyFileName( string id )
		{
			if (string.IsNullOrEmpty( id ))
				return null;
			// Example: id 'abc' becomes 'abc.dll' inside
			// EnvironmentProperties.DynamicAssemblyPath.
			return Path.Combine( EnvironmentProperties.DynamicAssemblyPath, id + ".dll" );
		}

		/// <summary>
		/// Adds the reference.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="type">The type.</param>
		public void AddReference( IComponent component, Type type )
		{
			// A null type still registers the reference, with no type name and no assembly to
			// cache.
			if (type != null)
				AddReference( component, null, type.FullName, type.Assembly );
			else
				AddReference( component, null, null, null );
		}

		/// <summary>
		/// Adds the reference.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="typeName">Name of the type.</param>
		public void AddReference( IComponent component, string typeName )
		{
			// Only the name is recorded and no assembly is cached, so GetAssembly must later load
			// it through the type resolution service.
			AddReference( component, null, typeName, null );
		}

		/// <summary>
		/// Removes the reference.
		/// </summary>
		/// <param name="component">The component.</param>
		public void RemoveReference( IComponent component )
		{
			RemoveReference( component, null );
		}

		/// <summary>
		/// Removes the reference.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="id">The id.</param>
		public void RemoveReference(IComponent component, string id )
		{
			if (!mDesignEnvironment)
			{
				Diagnostic.TraceWarning( TraceCategory.TYPE_REFERENCE_SERVICE, NOT_SUPPORTED_MODE );
				return;
			}

			if (component == null)
				throw new ArgumentNullException( "component" );

			// Get design component
			IDesignComponent designComponent = GetDesignComponent( component, true );
			if (designComponent == null)
				return;
			IDynamicAssemblyReferences references = designComponent.DynamicAssemblyReferences;
			if (references == null)
			{
				Diagnostic.TraceWarning( TraceCategory.TYPE_REFERENCE_SERVICE, string.Format( NO_DYNAMIC_REFERENCES, designComponent.Name ) );
				return;
			}

			// The name must be built the same way AddReference built it, from the same id or
			// identity, or nothing is found.
			AssemblyName name = GetAssemblyName( component, id );

			bool found = false;

			// Remove assembly name from referenced assemblies.
			IAssemblyReferences assemblyReferences = designComponent.AssemblyReferences;
			if (assemblyReferences != null)
			{
				if (assemblyReferences.Contains( name ))
				{
					// The name is also removed from the design component's ordinary assembly
					// references.
					assemblyReferences.Remove( name );
					found = true;
				}

			}
			// Remove reference if found

			if (references.Contains( name ))
			{
				// The path is taken before removal and depends only on the name; the file is
				// queued, not deleted, until the designer is saved.
				string fileName = GetAssemblyFileName( name.Name ); // Get file name

				// Only a successful Remove queues the file; if Contains finds the reference but
				// Remove refuses it, nothing is queued.
				if (references.Remove(name, id))
				{
					// Add orphaned file to cleanup list.
					ComponentIdentity key = designComponent.UniqueId;
					List<string> cleanupList;
					if (mCleanupList.ContainsKey( key ))
					{
						cleanupList = mCleanupList[ key ];
					}
					else
					{
						cleanupList  = new List<string>();
						mCleanupList.Add( key, cleanupList );
					}
					// Duplicates are skipped, so removing the same reference more than once queues
					// its file once.
					if (!cleanupList.Contains( fileName ))
						cleanupList.Add( fileName );

					found = true;
				}
				
			}

			// The designer is notified only when something was actually removed from either
			// collection.
			if (found)
			{
				// Reference has been changed - update design surface.
				IComponentChangeService cfsvc = component.Site.GetService(typeof( IComponentChangeService )) as IComponentChangeService;
				if (cfsvc != null)
				{
					cfsvc.OnComponentChanged( component, null, null, null );
				}
			}

		}

		/// <summary>
		/// Gets an runtime accessable assembly containing a component 
		/// and all its referenced types (custom types or custom parameter types for methods).
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="typeNames">The type names in the assembly.</param>
		/// <returns>Instance of the assembly.</returns>
		public Assembly GetAssembly( IComponent component, out List<string> typeNames)
		{
			return GetAssembly( component, (string) null, out typeNames );
		}

		/// <summary>
		/// Gets an runtime accessable assembly containing a component with a specified identifier
		/// and all its referenced types (custom types or custom parameter types for methods). 
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="id">The component identifier.</param>
		/// <param name="typeNames">The type names in the assembly.</param>
		/// <returns>Instance of the assembly.</returns>
		public Assembly GetAssembly( IComponent component, string id, out List<string> typeNames )
		{
			if (component == null)
				throw new ArgumentNullException( "component" );

			// The type resolution service is required even on paths that later return null, so its
			// absence always throws.
			ITypeResolutionService typeResolutionService = mServiceProvider.GetService(typeof( ITypeResolutionService )) as ITypeResolutionService;
			if (typeResolutionService == null)
			{
				throw new ServiceNotAvailableException( typeof( ITypeResolutionService ) );
			}

			typeNames = null;

			// Get design component references for a specified component.
			IDynamicAssemblyReferences references = GetDesignComponentReferences( component, false );
			// Returning here also leaves typeNames null.
			if (references == null)
				return null;

			// Get assembly name
			AssemblyName assemblyName = GetAssemblyName( component, id );
			Assembly assembly = null;
			// At run time, names with a known dynamic prefix (see IsDynamicAssembly) bypass the
			// reference collection and the local cache and are loaded directly.
			if (EnvironmentProperties.RuntimeEnvironment && TypeResolutionHelper.IsDynamicAssembly( assemblyName ) )
			{
				// The true argument asks the type resolution service to throw if the assembly
				// cannot be found.
				assembly = typeResolutionService.GetAssembly( assemblyName, true );
				if (assembly != null)
				{
					ComponentIdentity identity = new ComponentIdentity( assemblyName.Name );
					string nameSpace = CodeDomHelper.GetDynamicTypeNamespace( identity );
					typeNames = new List<string>();
					foreach( Type type in assembly.GetTypes())
					{
						// Types are listed by namespace prefix rather than from a stored
						// reference; with namespace N, both N.Foo and N.Sub.Bar are included.
						if (type.Namespace.StartsWith( nameSpace ))
							typeNames.Add( type.FullName );
					}
				}
				return assembly;
			}

			// Elsewhere only assemblies registered for this component are returned; an
			// unregistered name gives null.
			IDynamicAssemblyReference reference = references[ assemblyName ];
			if (reference == null)
				return null;
			// The local cache takes precedence over loading through the type resolution service.
			if (this.mAssemblyList.ContainsKey(assemblyName.Name))
				assembly = this.mAssemblyList[assemblyName.Name];
			if (assembly == null) // not in the local cache
				assembly = typeResolutionService.GetAssembly( assemblyName, true );
			if (assembly != null)
				typeNames = reference.TypeNames;

			return assembly;
		}

		/// <summary>
		/// Gets an runtime accessable assembly containing a component 
		/// and all its referenced custom types or custom parameter types for methods derived from a speciifed class type. 
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="classType">The base class type.</param>
		/// <param name="typeNames">The type names in the assembly.</param>
		/// <returns>Instance of the assembly.</returns>
		public Assembly GetAssembly( IComponent component, Type classType, out List<string> typeNames)
		{
			return GetAssembly( component, classType, null, out typeNames );
		}

		/// <summary>
		/// Gets an runtime accessable assembly containing a component with a specified identifier
		/// and all its referenced custom types or custom parameter types for methods derived from a specified class type.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <param name="classType">The base class type.</param>
		/// <param name="id">The component identifier.</param>
		/// <param name="typeNames">The type names in the assembly.</param>
		/// <returns>Instance of the assembly.</returns>
		public Assembly GetAssembly( IComponent component, Type classType, string id, out List<string> typeNames)
		{
			Assembly assembly = GetAssembly( component, id, out typeNames );
			// Without a classType this overload returns the same result as the unfiltered one.
			if (assembly != null && classType != null)
			{
				typeNames = new List<string>();
				// Filter references by base type
				foreach(Type item in assembly.GetTypes())
				{
					// IsSubclassOf excludes classType itself and interfaces it implements, so only
					// public classes deriving from it are listed.
					if (item.IsClass && item.IsPublic && item.IsSubclassOf( classType ))
					{
						typeNames.Add( item.FullName );
					}
				}

				// An assembly with no matching class is reported as null, while typeNames stays an
				// empty list.
				if (typeNames.Count == 0)
					assembly = null;
			}
			
			return assembly;
		}

		#endregion
	}
}
