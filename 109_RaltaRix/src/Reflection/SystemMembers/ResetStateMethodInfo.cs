using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Services;
using RaltaRix.Design;

namespace RaltaRix.Reflection.SystemMembers
{
    /// <summary>
    /// Resets state of the component instance and it's design time child components (components it
    /// creates and adds).  All components that it resets are reinitialized from the type.
    /// </summary>
    public class ResetStateMethodInfo : MethodInfo
    {
        /// <summary>
        /// This is used only to report DeclaringType and ReflectedType. Invoke acts on its obj
        /// argument, not on this instance.
        /// </summary>
        private object mInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetStateMethodInfo"/> class.
        /// </summary>
        /// <param name="instance">Instance of the component with design time children to be reset.</param>
        public ResetStateMethodInfo(object instance)
        {
            mInstance = instance;
        }

        //This method has the responsibility to go throug all the properties on a component and reset their values.
        private static void ResetComponent(IComponent comp, ComponentIdentityCollection excludeList, string[] excludePropertyList = null)
        {
            // This is checked first, so an excluded component keeps all its values. If it is a
            // design component, its children are not visited through it either.
            if (excludeList.Contains(comp.GetUniqueId()))
                return;

            // Only the root call passes null, so the root's ResetStateExcludePropertiesAttribute
            // list is handed to every child. A child reads its own attribute only when the root
            // had none.
            if (excludePropertyList == null)
            {
                // inherit is false, so the attribute must sit on the component's own class.
                var resetStateAttribute = comp.GetType().GetCustomAttribute<ResetStateExcludePropertiesAttribute>(false);

                if (resetStateAttribute != null)
                {
                    excludePropertyList = resetStateAttribute.Properties;
                }
            }

            ResettableAttribute resetAtt = HierarchyHelper.GetSingleAttribute(comp.GetType(), typeof(ResettableAttribute), true) as ResettableAttribute;
            //Cannot reset this comp, skip.
            if (resetAtt != null && !resetAtt.CanReset)
                return;

            object orgItem;

            //Design Time Component
            if (comp is IDesignComponent)
            {
                //Create the Gold copy object
                orgItem = Activator.CreateInstance(comp.GetType());
            }
            else
            {
                //create orgItem from CloningService
                ICloningService cloningService = comp.Site.GetService<ICloningService>(true);
                orgItem = cloningService.CloneInstance(comp.GetUniqueId());
            }

            //Reset the state of JUST this component.
            foreach (PropertyInfo prop in comp.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // ISite-typed properties are skipped so the component is not moved onto the
                // baseline's site.
                if (!typeof(ISite).IsAssignableFrom(prop.PropertyType))
                {
                    if (prop.CanRead && prop.CanWrite)
                    {
                        // Id is excluded by name, whether or not it is writable.
                        if (!prop.Name.Equals("Id"))//Because its read only property, this will not be hit anyways.
                        {
                            if (excludePropertyList == null || !excludePropertyList.Contains(prop.Name))
                            {
                                object objVal = prop.GetValue(comp, null);
                                object orgVal = prop.GetValue(orgItem, null);

                                // When both values are null there is nothing to restore.
                                if ((objVal != null) || (orgVal != null))
                                {
                                    // The values are compared with the current value's Equals. A
                                    // reference type without an override never equals the
                                    // baseline's object, so that object is assigned to the
                                    // component.
                                    if (objVal == null || orgVal == null || !objVal.Equals(orgVal))
                                    {
                                        prop.SetValue(comp, orgVal, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            //for the fully reinitialized scenario, reset all the child components
            if (comp is IDesignComponent)
            {
                // The whole container of the design component is walked. Skipping comp itself
                // and other design components in the container stops them resetting each other recursively.
                foreach (IComponent temp in comp.Site.Container.Components)
                {
                    if (comp != temp && !(temp is IDesignComponent))
                    {
                        // The same exclude lists are passed down, so excluded ids and properties
                        // hold for children too.
                        ResetComponent(temp, excludeList, excludePropertyList);
                    }
                }
            }

            // The baseline is disposed last, after its values have been copied and the children
            // reset. Objects it handed to the component stay referenced there.
            if (orgItem is IDisposable disposableComp)
            {
                disposableComp.Dispose();
            }
        }

        /// <summary>
        /// When overridden in a derived class, invokes the reflected method or constructor with the given parameters.
        /// </summary>
        /// <param name="obj">The object on which to invoke the method or constructor.</param>
        /// <param name="invokeAttr">A bitmask that is a combination of 0 or more bit flags from <see cref="T:System.Reflection.BindingFlags" />. If <paramref name="binder" /> is null, this parameter is also assigned the default binder.</param>
        /// <param name="binder">An object that enables the binding, coercion of argument types, invocation of members, and retrieval of <see cref="T:System.Reflection.MemberInfo" /> objects through reflection. If <paramref name="binder" /> is null, the default binder is used.</param>
        /// <param name="parameters">An array of arguments that matches in number, order, and type the parameters of the method or constructor to invoke. If there are no parameters. this should be null.</param>
        /// <param name="culture">The default binder ignores this parameter. This parameter is necessary when you invoke a method that has a string parameter with a different culture. For example, if you call a method that expects a <see cref="T:System.Double" /> argument and pass in a numeric string parameter, the string would have to be converted from a string format in culture A to an int in culture B. Passing the CultureInfo object for culture A on the call allows genuine numbers in different cultures to be successfully converted.</param>
        /// <returns>
        /// Always null.
        /// </returns>
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            // The provider's list replaces this empty default only when it is non-null and
            // non-empty.
            ComponentIdentityCollection excludeList = new ComponentIdentityCollection();
            if (obj is IComponentResetExcludeProvider)
            {
                IComponentResetExcludeProvider provider = (IComponentResetExcludeProvider)obj;
                if ((provider.ResetExcludeList != null) && (provider.ResetExcludeList.Count > 0))
                {
                    excludeList = provider.ResetExcludeList;
                }            
            }

            // obj must implement IComponent, or the cast throws InvalidCastException.
            IComponent component = (IComponent)obj;
            ResetComponent(component, excludeList, null);
            // The method is void, so Invoke reports null.
            return null;
        }

        /// <summary>
        /// For a method, this will return the type of the return type.
        /// </summary>
        /// <returns>
        /// An object that represents the type of the return type of the method.
        /// </returns>
        public override Type ReturnType
        {
            get
            {
                return typeof(void);
            }
        }

        /// <summary>
        /// Gets the type where the method is declared.
        /// </summary>
        /// <returns>
        /// An object that represents the class where the method is declared.
        /// </returns>
        public override Type DeclaringType
        {
            get
            {
                // This reads mInstance, so a null instance makes it throw NullReferenceException.
                return mInstance.GetType();
            }
        }

        /// <summary>
        /// When overridden in a derived class, indicates whether one or more instance of <paramref name="attributeType" /> is defined on this member.
        /// </summary>
        /// <param name="attributeType">The Type object to which the custom attributes are applied.</param>
        /// <param name="inherit">true to search this member's inheritance chain to find the attributes; otherwise, false. This parameter is ignored for properties and events; see Remarks.</param>
        /// <returns>
        /// true if one or more instance of <paramref name="attributeType" /> is defined on this member; otherwise, false.
        /// </returns>
        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }

        /// <summary>
        /// Gets a string representing the name of the current method.
        /// </summary>
        /// <returns>
        /// A string containing the name of this method.
        /// </returns>
        public override string Name
        {
            get
            {
                return "ResetState";
            }
        }

        /// <summary>
        /// For a method, this gets the type that was used to obtain the <see cref="T:System.Reflection.MethodInfo" /> (<see cref="T:System.Type" /> object), which is not necessarily the Type object where the method is declared.
        /// </summary>
        /// <returns>
        /// An object that represents the type associated with the <see cref="T:System.Reflection.MethodInfo" />.
        /// </returns>
        public override Type ReflectedType
        {
            get
            {
                return mInstance.GetType();
            }
        }

        /// <summary>
        /// When implemented by a derived class, returns the attributes for this method.
        /// </summary>
        /// <returns>
        /// The attributes for this method.
        /// </returns>
        public override MethodAttributes Attributes
        {
            get
            {
                return MethodAttributes.PrivateScope;
            }
        }

        /// <summary>
        /// Returns the implementation flags for this method.
        /// </summary>
        /// <returns>
        /// The implementation flags for this method.
        /// </returns>
        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return MethodImplAttributes.IL;
        }

        /// <summary>
        /// When implemented by a derived class, gets the parameters of the specified method.
        /// </summary>
        /// <returns>
        /// An array of <see cref="T:System.Reflection.ParameterInfo" /> containing information that matches the signature of the method (or constructor) reflected by this <see cref="T:System.Reflection.MethodBase" /> instance.
        /// </returns>
        public override ParameterInfo[] GetParameters()
        {
            // ResetState takes no arguments.
            return new ParameterInfo[0];
        }

        /// <summary>
        /// When overridden in a derived class, returns the <see cref="T:System.Reflection.MethodInfo" /> for the method on the direct or indirect base class in which the method represented by this instance was first declared.
        /// </summary>
        /// <returns>
        /// Always null.
        /// </returns>
        public override System.Reflection.MethodInfo GetBaseDefinition()
        {
            return null;
        }

        /// <summary>
        /// Gets a handle to the internal metadata representation of a method.
        /// </summary>
        /// <returns>A default <see cref="T:System.RuntimeMethodHandle" />.</returns>
        public override System.RuntimeMethodHandle MethodHandle
        {
            get
            {
                return new System.RuntimeMethodHandle();
            }
        }

        /// <summary>
        /// Gets a custom attribute provider object for the method's return type.
        /// </summary>
        /// <returns>Always null.</returns>
        public override System.Reflection.ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an array of all custom attributes associated with this member.
        /// </summary>
        /// <param name="inherit">Currently ignored on all members. No attributes are inherited.</param>
        /// <returns>An array holding the description attribute.</returns>
        public override object[] GetCustomAttributes(bool inherit)
        {
            // A null type means all attributes, which here is only the description.
            return GetCustomAttributes(null, inherit);
        }

        /// <summary>
        /// Returns an array of custom attributes specified by type that are associated with this member.
        /// </summary>
        /// <param name="attributeType">The type representing the attribute.</param>
        /// <param name="inherit">Currently ignored on all members. No attributes are inherited.</param>
        /// <returns>An array holding the description attribute, or an empty array for other attribute types.</returns>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            if ((attributeType == null) || (attributeType == typeof(DescriptionAttribute)))
            {
                return new Attribute[] { new DescriptionAttribute("Resets all component properties to their initial values.") };
            }
            else
            {
                return new Attribute[0];
            }
        }
    }
}
