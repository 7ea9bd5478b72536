using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Reflection.SystemMembers
{
    /// <summary>
    /// Implements <see cref="IComponentCreator" /> to reset the state of a component.
    /// </summary>
    public class ResetComponentCreator : IComponentCreator
    {
        private IComponent mComponent;
        private ITypeResolutionService mTypeResolutionService;
        /// <summary>
        /// This maps site name to component. A later component with the same site name overwrites
        /// an earlier one.
        /// </summary>
        Hashtable mCompFromName = new Hashtable(4);//didn't use Generics for performance of Index value type int enumeration.
        /// <summary>
        /// This is used as a set of names already reset. Only the keys matter, and the values are
        /// null.
        /// </summary>
        Hashtable mCompResetStatusFromName = new Hashtable(4);//didn't use Generics for performance of Index value type int enumeration.

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetComponentCreator"/> class.
        /// </summary>
        /// <param name="component">Component whose state is being reset.</param>
        /// <param name="excludeList">A list of component id that need to be excluded from the reset</param>
        /// <exception cref="ServiceNotAvailableException">Thrown when an instance of <see cref="ITypeResolutionService" /> cannot be acquired.</exception>
        public ResetComponentCreator(IComponent component, ComponentIdentityCollection excludeList)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            mComponent = component;
            // The component must be sited, because the type service comes from its site.
            mTypeResolutionService = mComponent.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if (mTypeResolutionService == null)
            {
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
            }

            IDesignComponent oComp = HierarchyHelper.GetDesignComponentForInstance(component);//retrieve the component.
            // The top-level design component is registered before the exclusion pass, so it is in
            // the map even if its id is on the exclude list.
            if (component == (IComponent)oComp)//its a top-level DesignComponent.
            {
                mCompFromName[component.Site.Name] = component;
            }
            foreach (IComponent oCurrComp in oComp.Site.Container.Components)
            {
                //skip the excluded objects
                if (excludeList != null)
                {
                    if (excludeList.Count > 0)
                    {
                        bool bSkip = false;
                        for (int i = 0; i < excludeList.Count; i++)
                        {
                            // Excluded components are left out of the map, so CreateComponent
                            // throws for their names.
                            if (excludeList[i] == oCurrComp.GetId())
                            {
                                bSkip = true;
                                break;
                            }
                        }
                        if (!bSkip)
                        {
                            mCompFromName[oCurrComp.Site.Name] = oCurrComp;
                        }
                    }
                    else
                    {
                        // A null or empty exclude list registers every component in the container.
                        mCompFromName[oCurrComp.Site.Name] = oCurrComp;
                    }
                }
                else
                {
                    mCompFromName[oCurrComp.Site.Name] = oCurrComp;
                }
            }
        }

        private void ResetComponentProperties(IComponent component)
        {
            // The descriptors come from the type, not the instance, so extender-provided
            // properties are not reset.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(component.GetType());

            if (props != null)
            {
                foreach (PropertyDescriptor oCurrPropInfo in props)
                {
                    // Name is kept so the site name, which is also the map key, stays stable. Only
                    // properties whose descriptor can reset them, through a DefaultValue or a
                    // Reset method, change. Others keep their values.
                    if (oCurrPropInfo.IsReadOnly == false)
                        if ("Name" != oCurrPropInfo.Name)
                            if (oCurrPropInfo.CanResetValue(component))
                                oCurrPropInfo.ResetValue(component);
                }
            }
        }


        #region IComponentCreator Members



        /// <summary>
        /// Gets the assemblies that the creator knows about.
        /// </summary>
        /// <value></value>
        /// <exception cref="NotImplementedException">Always thrown.  This property has no implementation.</exception>
        public AssemblyReferenceCollection AssemblyReferences
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns the type from it's given full name (ex: "System.IO.FileInfo").
        /// </summary>
        /// <param name="type">Type to return.</param>
        /// <returns>Type requested or null.</returns>
        public Type GetType(string type)
        {
            return mTypeResolutionService.GetType(type);
        }

        /// <summary>
        /// Gets a type from an assembly and type reference.
        /// </summary>
        /// <param name="assembly">Assembly that the type resides in.</param>
        /// <param name="type">Type to return.</param>
        /// <returns>Type requested or null.</returns>
        public Type GetType(string assembly, string type)
        {
            // AssemblyName throws on a malformed name, and an unresolved assembly gives null.
            AssemblyName assemblyName = new AssemblyName(assembly);

            Assembly resolvedAssembly = mTypeResolutionService.GetAssembly(assemblyName);
            if (resolvedAssembly != null)
            {
                return resolvedAssembly.GetType(type);
            }
            return null;
        }

        /// <summary>
        /// Creates an object for use as a value by serialization.
        /// </summary>
        /// <param name="objectClass">The type of the object to create.</param>
        /// <returns>
        /// A new instance of the type.
        /// </returns>
        public object CreateObject(Type objectClass)
        {
            object value;
            // string has no parameterless constructor, so Activator.CreateInstance would throw. An
            // empty string is returned instead.
            if (objectClass == typeof(string))
            {
                value = string.Empty;
            }
            else
            {
                value = Activator.CreateInstance(objectClass);
            }
            return value;
        }

        /// <summary>
        /// Creates an object for use as a value by serialization.
        /// </summary>
        /// <param name="objectClass">The type of the object to create.</param>
        /// <param name="args">The arguments to pass to constructor.</param>
        /// <returns>
        /// A new instance of the type.
        /// </returns>
        public object CreateObject(Type objectClass, object[] args)
        {
            // Without constructor arguments the parameterless path is used.
            if (args == null || args.Length == 0)
                return CreateObject(objectClass);
            return Activator.CreateInstance(objectClass, args);
        }

        /// <summary>
        /// Creates an instance descriptor to describe a value by serialization.
        /// </summary>
        /// <param name="objectClass">The type of the object to create.</param>
        /// <param name="member">Reflection member info.</param>
        /// <param name="args">The data to create the descriptor from.</param>
        /// <param name="isComplete">If true, the args provide all values necessary to create the object.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException">Always thrown.  This member is not implemented.</exception>
        public object CreateInstanceDescriptor(Type objectClass, MemberInfo member, object[] args, bool isComplete)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates a design component instance for the given name and type.
        /// </summary>
        /// <param name="type">Type of component to create.</param>
        /// <param name="name">Name of component to create.</param>
        /// <returns>The created component.</returns>
        /// <exception cref="NotImplementedException">Always thrown.  This member is not implemented.</exception>
        public IComponent CreateDesignComponent(Type type, string name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates a component instance based on the component and its type.
        /// </summary>
        /// <param name="componentClass">Type of component to create.</param>
        /// <returns>The created component.</returns>
        public IComponent CreateComponent(Type componentClass)
        {
            // This returns null when the created type is not an IComponent.
            return Activator.CreateInstance(componentClass) as IComponent;
        }

        /// <summary>
        /// Returns the known component with the given name, resetting its properties the first time it is requested.
        /// </summary>
        /// <param name="componentClass">Type of component to create.</param>
        /// <param name="name">Name of component to add.</param>
        /// <returns>The component.</returns>
        /// <exception cref="NullReferenceException">Thrown if the component cannot be obtained.</exception>
        public IComponent CreateComponent(Type componentClass, string name)
        {
            // componentClass is ignored, so the existing component with this name is returned and
            // never a new one. Hashtable returns null for a missing key instead of throwing.
            object instance = mCompFromName[name];

            if (instance == null)
                throw new NullReferenceException(string.Format("Could not get reference to component: {0}.", name));

            IComponent o = (IComponent)instance;
            //Reset the state only once.
            if (!mCompResetStatusFromName.ContainsKey(name))
            {
                mCompResetStatusFromName[name] = null;
                ResetComponentProperties(o);
            }
            return o;
        }
        #endregion
    }
}
