/*
 * Supplies the type descriptor context that is handed to converters and editors. It carries the
 * edited instance, its property descriptor and a service provider, and forwards component change
 * notifications to the designer's IComponentChangeService when one was found. Callers bracket an
 * edit with SuspendComponentChanges and ResumeComponentChanges. While suspended,
 * OnComponentChanged only records Modified, and resuming raises a single ComponentChanged if a
 * change was recorded. Only the IComponent constructor looks up the change service, so plain
 * objects get a context that never reports changes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Provides a <see cref="ITypeDescriptorContext"/> implementation and contextual information
    /// for editor services.
    /// </summary>
    public class UIEditorTypeDescriptorContext : IUIEditorTypeDescriptorContext
    {
        /// <summary>
        /// A delegate implementation for <see cref="IServiceProvider"/>.
        /// </summary>
        private readonly IServiceProvider mServiceProvider;

        /// <summary>
        /// An instance of <see cref="IComponentChangeService"/> (<c>optional</c>).
        /// </summary>
        private readonly IComponentChangeService mComponentChangeService;

        /// <summary>
        /// Gets an <see cref="IContainer"/> that represents the container for this instance. 
        /// </summary>
        /// <returns>
        /// The <see cref="IContainer"/> the <see cref="IComponent"/> was added to. If there
        /// is no <see cref="IContainer"/>, this property value is null.
        /// </returns>
        public IContainer Container
        {
            // Developer Notes: IContainter and IComponent is the ISite of an Designer.
            // So we get the designer container which contains all the current components
            get { return (Instance as IComponent)?.Site?.Container; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIEditorTypeDescriptorContext"/> class.
        /// </summary>
        /// <param name="instance">The instance of the component that has been selected</param>
        /// <param name="propertyDescriptor">The property of the component that has been selected</param>
        /// <param name="serviceProvider">The service provider used to create an instance of the services</param>
        public UIEditorTypeDescriptorContext(object instance, PropertyDescriptor propertyDescriptor, IServiceProvider serviceProvider)
        {
            // All three arguments are required, and the first null one in this order throws
            // ArgumentNullException.
            this.mServiceProvider      = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.Instance              = instance ?? throw new ArgumentNullException(nameof(instance));
            this.PropertyDescriptor    = propertyDescriptor ?? throw new ArgumentNullException(nameof(propertyDescriptor));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIEditorTypeDescriptorContext"/> class.
        /// </summary>
        /// <param name="component">The component instance that has been selected</param>
        /// <param name="propertyDescriptor">The property of the component that has been selected</param>
        /// <param name="serviceProvider">The service provider used to create an instance of the services</param>
        public UIEditorTypeDescriptorContext(IComponent component, PropertyDescriptor propertyDescriptor, IServiceProvider serviceProvider) 
            : this((object)component, propertyDescriptor, serviceProvider)
        {
            // Only components get a change service. When the provider has none, the field stays
            // null and change reporting does nothing.
            this.mComponentChangeService = serviceProvider.GetService<IComponentChangeService>();
        }

        /// <summary>
        /// Gets the instance of the component that has been selected
        /// </summary>
        public object Instance { get; }

        /// <summary>
        /// Gets the property of the component that has been selected
        /// </summary>
        public PropertyDescriptor PropertyDescriptor { get; }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <returns>
        /// A service object of type <paramref name="serviceType"/>.-or- null if there is no
        /// service object of type <paramref name="serviceType"/>.
        /// </returns>
        /// <param name="serviceType">
        /// An <see cref="Type"/> object representing the type of service object to get.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="serviceType"/> is null.
        /// </exception>
        public object GetService(Type serviceType)
        {
            // Every lookup goes to the provider given at construction, which is the component's
            // site when UIEditorService found a sited component.
            return mServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Call this method to report a <see cref="IComponentChangeService.ComponentChanging"/>.
        /// </summary>
        /// <returns>
        /// <c>True</c> if the change is permitted; otherwise, <c>False</c>.
        /// </returns>
        public bool OnComponentChanging()
        {
            // This always returns true, so callers are never vetoed. While suspended, or without a
            // change service, it skips ComponentChanging entirely.
            if (ChangesSuspended)
                return true;
            if (mComponentChangeService == null)
                return true;
            mComponentChangeService.OnComponentChanging(Instance, PropertyDescriptor);
            return true;
        }

        /// <summary>
        /// Call this method to report a <see cref="IComponentChangeService.ComponentChanged"/>.
        /// </summary>
        public void OnComponentChanged()
        {
            // While suspended, the change is only recorded so that it can be raised once on
            // resume. When it is raised, the old and new values are passed as null.
            if (ChangesSuspended)
            {
                Modified = true;
            }
            else
            {
                mComponentChangeService?.OnComponentChanged(Instance, PropertyDescriptor, null, null);
            }
        }

        /// <summary>
        /// Suspends changes.
        /// </summary>
        public void SuspendComponentChanges()
        {
            // Suspends are not counted, so one ResumeComponentChanges ends every suspension.
            ChangesSuspended = true;
        }

        /// <summary>
        /// Resumes changes.
        /// </summary>
        public void ResumeComponentChanges()
        {
            // ChangesSuspended is cleared first so that OnComponentChanged below reaches the
            // change service instead of setting Modified again. Example: two changes while
            // suspended set Modified once and produce a single ComponentChanged here.
            ChangesSuspended = false;
            if (!Modified)
                return;
            // Modified is reset before notifying, so it does not carry over into the next
            // suspension.
            Modified = false;
            OnComponentChanged();
        }

        /// <summary>
        /// Gets or sets a value indicating whether changes are suspended.
        /// </summary>
        /// <returns><c>True</c> if component changes are suspended; otherwise, <c>False</c>.</returns>
        public bool ChangesSuspended { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="PropertyDescriptor"/>
        /// is modified.
        /// </summary>
        /// <returns>
        /// <c>True</c> if the <see cref="PropertyDescriptor"/> is modified; otherwise, <c>False</c>.
        /// </returns>
        public bool Modified { get; set; }
    }
}
