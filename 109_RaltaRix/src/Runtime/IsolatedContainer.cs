/*
 * Keeps its own list of components and gives each one a ComponentSite that points back to this
 * container and to a service container passed in at construction. Every service lookup, add and
 * remove is forwarded to that shared service container, so services are visible to all sites
 * created here. Components are found by site name, and the component list is copied whenever it is
 * handed out or disposed. RootComponent holds only what callers assign, since Add never sets it,
 * and after Dispose the container holds no list.
 */
using System;
using System.Collections.Generic ;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Design;

namespace RaltaRix.Runtime
{
    /// <summary>
    /// A component container used within a context to enclosed components in isolated scopes.
    /// </summary>
    public class IsolatedContainer : IRuntimeContainer
    {
        /// <summary>
        /// The root component that has been sited in this container
        /// </summary>
        public IComponent RootComponent { get; set; }

        /// <summary>
        /// List of components in container
        /// </summary>
        List<IComponent> mComponents = new List<IComponent>();
        /// <summary>
        /// Shared by this container and every site it creates; the constructor accepts it without
        /// checking it.
        /// </summary>
        IServiceContainer mServiceContainer;

        public IsolatedContainer(IServiceContainer serviceContainer)
        {
            mServiceContainer = serviceContainer;            
        }

        #region IContainer implementation
        public void Add(IComponent component)
        {
            Add(component, string.Empty);
        }

        /// <summary>
        /// When no name is given, it uses a Control's Name, otherwise the value of a public
        /// property named Name read through reflection and cast to string; failing both, the name
        /// stays as passed.
        /// </summary>
        public void Add(IComponent component, string name)
        {
            //make sure provided with a name
            if (string.IsNullOrEmpty(name))
            {
                if (component is Control)
                {
                    name = ((Control)component).Name;
                }
                else 
                {
                    PropertyInfo propNameInfo = component.GetType().GetProperty("Name");
                    if (propNameInfo != null)
                    {
                        name = (string)propNameInfo.GetValue(component,null);
                    }
                }
            }
            
            //create a site for the child component and add it to the collection
            component.Site = new RaltaRix.Design.ComponentSite(component, name, mServiceContainer, this);
            // Any earlier site on the component is replaced; nothing checks whether the component
            // is already present, so adding it twice lists it twice.
            mComponents.Add(component);

        }

        /// <summary>
        /// The site is cleared after removal, so the component no longer reaches this container's
        /// services through it.
        /// </summary>
        public void Remove(IComponent component)
        {
            mComponents.Remove(component);
            component.Site = null;
        }

        public ComponentCollection Components
        {
            // Each call builds a new ComponentCollection from a snapshot array, so later Add or
            // Remove calls do not change a collection already returned.
            get { return new ComponentCollection(mComponents.ToArray());}
        }

        public void Dispose()
        {
            // Iterates a copy because a component's Dispose can call back into Remove, as
            // System.ComponentModel.Component does through its site's container, and that would
            // otherwise change the list during the loop.
            IComponent[] comps = mComponents.ToArray();
            foreach (IComponent comp in comps)
            {
                comp.Dispose();
            }
            mComponents.Clear(); //remove all components
            // The list is gone after this, so the container must not be used again.
            mComponents = null;
        }
        #endregion
        #region IServiceProvider implementation
        public object GetService(Type serviceType)
        {
            return mServiceContainer.GetService(serviceType);
        }

        #endregion
        #region IServiceContainer implementation
        public void AddService(Type serviceType, object serviceInstance)
        {
            mServiceContainer.AddService(serviceType, serviceInstance);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            mServiceContainer.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            mServiceContainer.AddService(serviceType, callback);
        }

        /// <summary>
        /// Add service to service collection
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="callback"></param>
        /// <param name="promote"></param>
        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            mServiceContainer.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            mServiceContainer.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            mServiceContainer.RemoveService(serviceType, promote);
        }

        #region IRuntimeContainer implementation
        /// <summary>
        /// An isolated container stands in no runtime context.
        /// </summary>
        public IRuntimeContext RuntimeContext
        {
            get { return null; }
        }

        /// <summary>
        /// The component sited in this container under the name, or null.
        /// </summary>
        public IComponent GetComponent(string name)
        {
            // Linear search over sited components with a case-sensitive name comparison; the first
            // match wins and unsited components are skipped.
            foreach (IComponent component in mComponents)
            {
                if (component.Site != null && component.Site.Name == name)
                    return component;
            }
            return null;
        }

        /// <summary>
        /// The path of the file of the design component held in this container.
        /// </summary>
        public string DesignComponentFilePath { get; set; }
        #endregion

        /// <summary>
        /// The root component that has been sited in this container (does not exist outside of designer)
        /// </summary>
        public IDesignComponent DesignComponent
        {
            get             
            { 
                // Null when no root component has been assigned or when it does not implement
                // IDesignComponent.
                return RootComponent as IDesignComponent; 
            }
        }

        #endregion
    }
}
