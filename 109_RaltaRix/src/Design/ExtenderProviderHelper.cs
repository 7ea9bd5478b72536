/*
 * Installs and removes the designer's rename support: a controller registered as the
 * IComponentRenameService, plus two extender providers that put a Name property on components.
 * NameExtenderProvider covers the root component and non-inherited components, while
 * NameInheritedExtenderProvider gives inherited non-root components a read-only Name. Setting Name
 * validates the new name, raises a cancellable ComponentRenaming event, updates the site and any
 * writable Name or DesignName property, then raises ComponentRenamed; the controller re-raises
 * these to its own subscribers. AddNameProviders and RemoveNameProviders are meant to be called as
 * a pair on the same service provider.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Design
{
	/// <summary>
	/// Implements helper methods for configuring extender providers for rename functionality.
	/// </summary>
	public static class ExtenderProviderHelper
	{
		/// <summary>
		/// Owns both providers and forwards their rename events; because this object is the
		/// registered IComponentRenameService, RemoveNameProviders finds the providers again by
		/// casting that service back to this type.
		/// </summary>
		private class NameExtenderProviderController : IComponentRenameService, IDisposable
		{
			private NameExtenderProvider mNameExtender;
			public NameExtenderProvider NameExtender
			{
				get { return mNameExtender; }
			}

			private NameInheritedExtenderProvider mNameInheritedExtender;
			public NameInheritedExtenderProvider NameInheritedExtender
			{
				get { return mNameInheritedExtender; }
			}

			#region Events

			/// <summary>
			/// Called when a Component is renaming.
			/// </summary>
			public event ComponentRenamingEventHandler ComponentRenaming;

			/// <summary>
			/// Called when a Component has been renamed.
			/// </summary>
			public event System.ComponentModel.Design.ComponentEventHandler ComponentRenamed;
			#endregion

			#region Ctor

			/// <summary>
			/// Initialize a new instance of <see cref="NameExtenderProviderController"/>.
			/// </summary>
			public NameExtenderProviderController()
			{
				// The plain provider forwards both the renaming and the renamed events.
				mNameExtender = new NameExtenderProvider();
				mNameExtender.ComponentRenaming += new ComponentRenamingEventHandler(this.NameExtender_ComponentRenaming);
				mNameExtender.ComponentRenamed += new System.ComponentModel.Design.ComponentEventHandler(this.NameExtender_ComponentRenamed);

				// Only ComponentRenaming is subscribed on the inherited provider, so the
				// controller's ComponentRenamed event is raised only for renames made through
				// NameExtender.
				mNameInheritedExtender = new NameInheritedExtenderProvider();
				mNameInheritedExtender.ComponentRenaming += new ComponentRenamingEventHandler(this.NameExtender_ComponentRenaming);
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Dispose of the base component.
			/// </summary>
			public void Dispose()
			{
				// Unsubscribing with a new delegate works because delegates to the same method and
				// target compare equal; clearing mBaseComponent drops the provider's reference to
				// the cached root component.
				if (this.mNameExtender != null)
				{
					this.mNameExtender.ComponentRenaming -= new ComponentRenamingEventHandler(this.NameExtender_ComponentRenaming);
					this.mNameExtender.ComponentRenamed -= new System.ComponentModel.Design.ComponentEventHandler(this.NameExtender_ComponentRenamed);
					this.mNameExtender.mBaseComponent = null;
					this.mNameExtender = null;
				}
                // The null checks and nulling of the fields make a second Dispose call do nothing.
                if (this.mNameInheritedExtender != null)
                {
                    this.mNameInheritedExtender.ComponentRenaming -= new ComponentRenamingEventHandler(this.NameExtender_ComponentRenaming);
                    this.mNameInheritedExtender.mBaseComponent = null;
                    this.mNameInheritedExtender = null;
                }
			}

			#endregion

			/// <summary>
			/// When a component is renaming, this method raises the ComponentRenaming event.
			/// </summary>
			/// <param name="sender">The sender of the event.</param>
			/// <param name="e">The arguments of the event.</param>
			private void NameExtender_ComponentRenaming(object sender, ComponentRenamingEventArgs e)
			{
				if (ComponentRenaming != null)
				{
					// Re-raised with the original sender and the same args object, so a handler
					// that sets Cancel here is seen by OnComponentRenaming.
					ComponentRenaming(sender, e);
				}
			}

			/// <summary>
			/// Raises the ComponentRenamed event.
			/// </summary>
			/// <param name="sender">The sender of the event.</param>
			/// <param name="e">The arguments of the component event.</param>
			private void NameExtender_ComponentRenamed(object sender, System.ComponentModel.Design.ComponentEventArgs e)
			{
				if (this.ComponentRenamed != null)
				{
					// Forwards ComponentRenamed unchanged, with the provider as sender.
					this.ComponentRenamed(sender, e);
				}
			}
		}

		/// <summary>
		/// ProvideProperty makes TypeDescriptor show GetName and SetName as a Name property on each
		/// IComponent for which CanExtend returns true.
		/// </summary>
		[ProvideProperty("Name", typeof(IComponent))]
		private class NameExtenderProvider : System.ComponentModel.IExtenderProvider
		{
			#region Fields
			
			/// <summary>
			/// Root component of the designer host, cached on first use by GetBaseComponent and
			/// cleared by the controller's Dispose; once set it is never refreshed, so a provider
			/// instance stays tied to one host.
			/// </summary>
			protected internal IComponent mBaseComponent;
			
			#endregion

			#region Events
			
			/// <summary>
			/// Called when a Component is renaming.
			/// </summary>
			public event ComponentRenamingEventHandler ComponentRenaming;

			/// <summary>
			/// Called when a Component has been renamed.
			/// </summary>
			public event System.ComponentModel.Design.ComponentEventHandler ComponentRenamed;
			#endregion
			
			#region Public/Protected Methods

			/// <summary>
			/// The ExtendedPropertyType of the Name ExtendedProperty.
			/// </summary>
			[DesignOnly(true)]
			[Category("Design")]
			[ParenthesizePropertyName(true)]
			[MergableProperty(false)]
			[Description("The name of this component.")]
			[ExtendedPropertyAttribute(true)]
			public virtual string GetName(IComponent comp)
			{
				// Unsited components have no name, so null is returned.
				ISite site = comp.Site;
				if (site != null)
				{
					return site.Name;
				}
				
				return null;
			}

			/// <summary>
			/// Set's the value of the Name ExtendedProperty.
			/// </summary>
			/// <param name="comp">The <see cref="IComponent"/> for which to set the new name.</param>
			/// <param name="newName">The new name value.</param>
			public void SetName(IComponent comp, string newName)
			{
				// Surrounding whitespace is trimmed first, so " Foo " becomes "Foo"; a null name
				// stays null.
				newName = newName?.Trim();
				// Validation runs only when the name differs ignoring case; a change of case
				// alone, such as "foo" to "Foo", skips it but still goes through the renaming
				// event and the assignments below.
				if (String.Compare(newName, comp.Site.Name, true) != 0)
				{
					INameValidationService service = comp.Site.GetService<INameValidationService>(true);

					try
					{
						// Any exception from ValidateName counts as a rejected name.
						service.ValidateName(comp.Site.Container, newName);
					}
					catch (Exception  ex)
					{
						IUIService uiService = comp.Site.GetService<IUIService>(false);
						// With a UI service the message is traced and shown to the user; otherwise
						// the exception is published through Diagnostic.
						if (uiService != null)
						{
							Diagnostic.TraceInfo(ex.Message);
							uiService.ShowError(ex);
						}
						else
							Diagnostic.PublishException(ex);
						// Thrown in both cases, so the rename stops here and the site name is left
						// unchanged.
						throw CheckoutException.Canceled;
					}
				}

				// Subscribers can veto through ComponentRenamingEventArgs.Cancel; a veto returns
				// silently with nothing changed.
				if( OnComponentRenaming( comp, comp.Site.Name, newName ) == false )
					return;
				
				// The site name is set first; then a public writable Name and DesignName property
				// on the component's type, if present, receive the same trimmed value.
				comp.Site.Name = newName;
				
				// Reflection on the runtime type finds only public properties named exactly Name.
				PropertyInfo info = comp.GetType().GetProperty("Name");
				if (info != null && info.CanWrite == true)
				{
					info.SetValue(comp, newName, null);
				}

				PropertyInfo info2 = comp.GetType().GetProperty("DesignName");
				if (info2 != null && info2.CanWrite == true)
				{
					info2.SetValue(comp, newName, null);
				}

				// ComponentRenamed fires only after the site and both reflected properties are
				// updated.
				OnComponentRenamed(comp);
			}

			/// <summary>
			/// Raises the ComponentRenaming event.
			/// </summary>
			/// <param name="component">The components being renamed.</param>
			/// <param name="oldName">The old name assigned to the component.</param>
			/// <param name="newName">The new name to be assigned to the component.</param>
			protected bool OnComponentRenaming(object component, string oldName, string newName)
			{
				// With no subscribers the rename is always allowed.
				if (ComponentRenaming == null)
				{
					return true;
				}

				ComponentRenamingEventArgs e = new ComponentRenamingEventArgs(component, oldName, newName);
				// Raised with this provider as sender; the controller passes the same args on, so
				// its subscribers decide Cancel.
				ComponentRenaming(this, e);
				return !e.Cancel;
			}
			
			/// <summary>
			/// Raises the ComponentRenamed event.
			/// </summary>
			/// <param name="component">The components being renamed.</param>
			protected void OnComponentRenamed(IComponent component)
			{
				if( ComponentRenamed != null)
				{
					ComponentRenamed(this, new System.ComponentModel.Design.ComponentEventArgs(component));
				}
			}

			/// <summary>
			/// Returns the base component from <see cref="IDesignerHost.RootComponent"/>.
			/// </summary>
			/// <param name="o">The object that wishes to extend.</param>
			protected IComponent GetBaseComponent(object o)
			{
				// Resolved from the first object's site and its IDesignerHost; if either is
				// missing the field stays null and resolution is tried again on the next call. The
				// object must be an IComponent or the cast throws.
				if(mBaseComponent == null)
				{
					ISite site = ((IComponent)o).Site;
					if(site != null)
					{
						IDesignerHost designerHost = site.GetService(typeof(IDesignerHost)) as IDesignerHost;
						if(designerHost != null)
							mBaseComponent = designerHost.RootComponent;
					}
				}

				return mBaseComponent;
			}

			#region IExtenderProvider Members

			/// <summary>
			/// Returns the value indicating whether the provided extender is able to extend the provided object.
			/// </summary>
			/// <param name="o">The object that wishes to extend.</param>
			public virtual bool CanExtend(object o)
			{
				// Inherited components other than the base component are extended by the inherited provider.
				//
				if (((object)GetBaseComponent(o)) != o && 
					!TypeDescriptor.GetAttributes(o)[typeof(InheritanceAttribute)].Equals(InheritanceAttribute.NotInherited))
				{
					return false;
				}

				// Extends the root component and every component whose InheritanceAttribute is
				// NotInherited; an unsited object before the root is cached gets a null root, so
				// its inheritance attribute alone decides.
				return true;
			}
			
			#endregion
			#endregion
		}


		/// <summary>
		/// Read-only Name provider for inherited components; its CanExtend is the exact complement
		/// of the base one, so every component gets exactly one Name property.
		/// </summary>
		private class NameInheritedExtenderProvider : NameExtenderProvider
		{
			#region Public/Protected Methods
			/// <summary>
			/// The ReadOnly icon will be shown in the PropertyGrid.
			/// </summary>
			/// <param name="comp">The component to check if inherited.</param>
			[ReadOnly(true)]
			public override string GetName(IComponent comp)
			{
				// Overridden only so the ReadOnly attribute applies; the value still comes from
				// the site.
				return base.GetName(comp);
			}


			/// <summary>
			/// Returns true if base component is not the object AND the component is inherited.
			/// </summary>
			public override bool CanExtend(object o)
			{
				if (((object)GetBaseComponent(o)) == o) //Don't extend the base component
				{
					return false;
				}

				//Only extend inherited components
				if (!TypeDescriptor.GetAttributes(o)[typeof(InheritanceAttribute)].Equals(InheritanceAttribute.NotInherited))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			#endregion
		}


		/// <summary>
		/// Adds the IComponentRenameService and the NameExtenderProvider to the service container of
		/// the passed DesignerLoader's IServiceContainer.
		/// </summary>
		/// <param name="serviceProvider">The <see cref="IServiceProvider"/> to interrogate for the 
		/// <see cref="IServiceContainer"/> and <see cref="IExtenderProviderService"/> services.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="serviceProvider"/> is null.</exception>
		/// <exception cref="ServiceNotAvailableException">Thrown if either the <see cref="IServiceContainer"/>
		/// or <see cref="IExtenderProviderService"/> services cannot be obtained.</exception>
		public static void AddNameProviders(IServiceProvider serviceProvider)
		{
			// Both services are fetched and checked before anything is registered, so a missing
			// one throws without leaving a partial setup.
			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			IServiceContainer container = serviceProvider.GetService(typeof(IServiceContainer)) as IServiceContainer;
			if (container == null) throw new ServiceNotAvailableException(typeof(IServiceContainer));

			IExtenderProviderService extenderService = serviceProvider.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
			if (extenderService == null) throw new ServiceNotAvailableException(typeof(IExtenderProviderService));

			// The controller is registered as the rename service before its providers are added;
			// RemoveNameProviders relies on finding this exact instance there.
			NameExtenderProviderController ctrl = new NameExtenderProviderController();
			container.AddService(typeof(IComponentRenameService), ctrl);
			extenderService.AddExtenderProvider(ctrl.NameExtender);
			extenderService.AddExtenderProvider(ctrl.NameInheritedExtender);
		}

		/// <summary>
		/// Removes the NameExtenderProviders registered by <see cref="AddNameProviders"/> and disposes
		/// the IComponentRenameService that owns them.
		/// </summary>
		/// <param name="serviceProvider">The <see cref="IServiceProvider"/> to interrogate for the 
		/// <see cref="IServiceContainer"/> and <see cref="IExtenderProviderService"/> services.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="serviceProvider"/> is null.</exception>
		/// <exception cref="ServiceNotAvailableException">Thrown if the <see cref="IServiceContainer"/>
		/// service cannot be obtained.</exception>
		public static void RemoveNameProviders(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			IServiceContainer container = serviceProvider.GetService(typeof(IServiceContainer)) as IServiceContainer;
			if (container == null) throw new ServiceNotAvailableException(typeof(IServiceContainer));

			IComponentRenameService renameSvc = container.GetService(typeof(IComponentRenameService)) as IComponentRenameService;
			// If no rename service is registered, or it is some other implementation, the call
			// returns without touching anything.
			if (renameSvc == null) return;

			NameExtenderProviderController ctrl = renameSvc as NameExtenderProviderController;
			if (ctrl == null) return;

			// The extender service is optional here, unlike in AddNameProviders; without it the
			// providers stay registered while the rename service is still removed and disposed.
			IExtenderProviderService service = serviceProvider.GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
			if( service != null )
			{
				service.RemoveExtenderProvider(ctrl.NameExtender);
				service.RemoveExtenderProvider(ctrl.NameInheritedExtender);
			}
			container.RemoveService(typeof(IComponentRenameService));
			// Disposed last, after removal, which unhooks the providers from the controller and
			// clears their cached root component.
			ctrl.Dispose();
		}
	}
}
