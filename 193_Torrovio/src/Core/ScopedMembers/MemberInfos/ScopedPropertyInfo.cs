/*
 * Builds a property out of separate getter and setter methods that may live on different
 * components. GetValue resolves the component for GetterAutomationId and invokes the getter on it.
 * SetValue resolves the component for SetterAutomationId and invokes the setter on it. Both
 * lookups go through the component dictionary service on every call, and the obj argument is never
 * used. The property reports no attributes, no index parameters, and the owner type as both
 * declaring and reflected type. CanWrite depends only on whether a setter method was given.
 */
using System;
using System.Globalization;
using System.Reflection;
using RaltaRix.Design;

namespace Torrovio.Core.ScopedMembers.MemberInfos
{
    /// <summary>
    /// Represents a property whose functionality wraps existing get/set property methods 
    /// from existing components and redirects to those methods when the value is read or written.
    /// </summary>
    public class ScopedPropertyInfo : PropertyInfo, Torrovio.RaltaRix.ITorrovioMember
    {
        private readonly Type mOwnerType;
        private readonly MethodInfo mGetMethodInfo;
        /// <summary>
        /// May be null, which makes the property read-only. SetValue assumes it is set, so callers
        /// check CanWrite first.
        /// </summary>
        private readonly MethodInfo? mSetMethodInfo;

        private readonly ComponentServices.IComponentDictionaryService mComponentDictionary;

        public ScopedPropertyInfo(string name,
            Type ownerType,
            Type propertyType,
            MethodInfo getMethodInfo,
            MethodInfo? setMethodInfo,
            ComponentIdentity getterAutomationId,
            ComponentIdentity setterAutomationId,
            ComponentServices.IComponentDictionaryService componentDictionary)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            // Only the getter identity is validated. setterAutomationId may be empty, which fits a
            // property without a setter.
            if (ComponentIdentity.IsNullOrEmpty(getterAutomationId))
            {
                throw new ArgumentNullException(nameof(getterAutomationId));
            }

            Name = name;
            // Taken as given and never checked against the getter's return type.
            PropertyType = propertyType ?? throw new ArgumentNullException(nameof(propertyType));
            mGetMethodInfo = getMethodInfo ?? throw new ArgumentNullException(nameof(getMethodInfo));
            mSetMethodInfo = setMethodInfo;

            GetterAutomationId = getterAutomationId;
            SetterAutomationId = setterAutomationId;
            mComponentDictionary = componentDictionary ?? throw new ArgumentNullException(nameof(componentDictionary));
            mOwnerType = ownerType ?? throw new ArgumentNullException(nameof(ownerType));
        }

        public ComponentIdentity GetterAutomationId { get; }
        public ComponentIdentity SetterAutomationId { get; }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder? binder, object[] index, CultureInfo? culture)
        {
            // Resolved afresh on every call, so when the getter and setter ids name different
            // components, reads come from one and writes go to the other. The getter is invoked
            // with no arguments, so it must take none. An exception inside it reaches the caller
            // wrapped in TargetInvocationException.
            var targetObj = mComponentDictionary.Get(GetterAutomationId, true);

            // Reading the property's value.
            return mGetMethodInfo.Invoke(targetObj, Array.Empty<object>());
        }

        public override void SetValue(object obj, object? value, BindingFlags invokeAttr, Binder? binder, object[] index, CultureInfo? culture)
        {
            // Uses the setter's own identity, which may differ from the getter's.
            var targetObj = mComponentDictionary.Get(SetterAutomationId, true);

            // Setting the value to the targeted object; value will be implicitly converted if necessary.
            mSetMethodInfo.Invoke(targetObj, new object[] { value });
        }

        /// <summary>
        /// Gets an array of the custom attributes for this property member, ignoring the <paramref name="inherit" /> parameter.
        /// </summary>
        /// <param name="inherit">This parameter is ignored for properties, because properties do not support inheritance. </param>
        /// <returns>An array that contains all the custom attributes.</returns>
        public override object[] GetCustomAttributes(bool inherit)
        {
            return Array.Empty<Attribute>();
        }

        /// <summary>
        /// Gets an array of the custom attributes of a specified type for this property member, ignoring the <paramref name="inherit" /> parameter.
        /// </summary>
        /// <param name="attributeType">The type of custom attribute to search for.</param>
        /// <param name="inherit">This parameter is ignored for properties, because properties do not support inheritance.</param>
        /// <returns>An array of custom attributes from the specified type applied to this member, or an array with zero (0) elements 
        ///     if no attributes of that type have been applied.
        /// </returns>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return Array.Empty<Attribute>();
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            // Returns only the getter, even when a setter exists, and ignores nonPublic.
            return new MethodInfo[] { mGetMethodInfo };
        }

        public override MethodInfo? GetGetMethod(bool nonPublic)
        {
            return mGetMethodInfo;
        }

        public override MethodInfo? GetSetMethod(bool nonPublic)
        {
            return mSetMethodInfo;
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            // An empty array marks the property as non-indexed, matching the empty argument list
            // GetValue passes to the getter.
            return Array.Empty<ParameterInfo>();
        }

        public override string Name { get; }
        public override Type DeclaringType => mOwnerType;
        public override Type ReflectedType => mOwnerType;
        public override Type PropertyType { get; }
        public override PropertyAttributes Attributes => PropertyAttributes.None;
        public override bool CanRead => true;
        /// <summary>
        /// Depends only on whether a setter method was supplied; SetterAutomationId is not
        /// considered.
        /// </summary>
        public override bool CanWrite => mSetMethodInfo != null;
    }
}
