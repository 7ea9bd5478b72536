/*
 * Exposes a property of one component under a new name. Its metadata comes from the original
 * PropertyInfo, while reads and writes go to whatever component the ComponentIdentity resolves to
 * in the component dictionary service, run through the safe-invoke helper. The caller supplies
 * Name, and the constructor flag supplies CanWrite; everything else, including attributes and
 * accessors, is forwarded to the original property. GetValue and SetValue ignore their obj,
 * binder, index and culture arguments, so the instance a caller passes never matters.
 */
using System;
using System.Globalization;
using System.Reflection;
using RaltaRix.Design;

namespace Torrovio.Core.ScopedMembers.MemberInfos
{
    public class RedirectedPropertyInfo : PropertyInfo, Torrovio.RaltaRix.ITorrovioMember
    {
        private readonly PropertyInfo mOriginalPropertyInfo;
        private readonly ComponentIdentity mOriginalCompId;
        /// <summary>
        /// Reported by CanWrite in place of the original property's own CanWrite.
        /// </summary>
        private readonly bool mCanWrite;

        private readonly ComponentServices.IComponentDictionaryService mComponentDictionary;
        private readonly ComponentServices.ISafeInvokeHelperService mSafeInvokeHelper;

        public RedirectedPropertyInfo(string name,
            PropertyInfo originalPropertyInfo,
            ComponentIdentity originalCompId,
            bool canWrite,
            ComponentServices.IComponentDictionaryService componentDictionary,
            ComponentServices.ISafeInvokeHelperService safeInvokeHelper)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            // Checked with ComponentIdentity.IsNullOrEmpty rather than a plain null check, so an
            // identity that it reports as empty is refused too.
            if (ComponentIdentity.IsNullOrEmpty(originalCompId))
            {
                throw new ArgumentNullException(nameof(originalCompId));
            }

            Name = name;
            mOriginalPropertyInfo = originalPropertyInfo ?? throw new ArgumentNullException(nameof(originalPropertyInfo));
            mOriginalCompId = originalCompId;
            mCanWrite = canWrite;
            mComponentDictionary = componentDictionary ?? throw new ArgumentNullException(nameof(componentDictionary));
            mSafeInvokeHelper = safeInvokeHelper ?? throw new ArgumentNullException(nameof(safeInvokeHelper));
        }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            // The target is looked up on every call, never cached. The value read follows whatever
            // component the dictionary holds for that identity at that moment.
            var targetObj = mComponentDictionary.Get(mOriginalCompId, true);
            return mSafeInvokeHelper.GetPropertyValue(targetObj, mOriginalPropertyInfo);
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            var targetObj = mComponentDictionary.Get(mOriginalCompId, true);
            // The value goes to the original property on the resolved component; mCanWrite is not
            // consulted here.
            mSafeInvokeHelper.SetPropertyValue(targetObj, mOriginalPropertyInfo, value);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return mOriginalPropertyInfo.IsDefined(attributeType, inherit);
        }

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            // These are the original property's accessors, named after the original property
            // rather than after this wrapper's Name.
            return mOriginalPropertyInfo.GetAccessors(nonPublic);
        }

        public override MethodInfo? GetGetMethod(bool nonPublic)
        {
            return mOriginalPropertyInfo.GetGetMethod(nonPublic);
        }

        public override MethodInfo? GetSetMethod(bool nonPublic)
        {
            return mOriginalPropertyInfo.GetSetMethod(nonPublic);
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            return mOriginalPropertyInfo.GetIndexParameters();
        }

        public override string Name { get; }
        public override Type? DeclaringType => mOriginalPropertyInfo.DeclaringType;
        public override Type? ReflectedType => mOriginalPropertyInfo.ReflectedType;
        public override Type? PropertyType => mOriginalPropertyInfo.PropertyType;
        public override PropertyAttributes Attributes => mOriginalPropertyInfo.Attributes;
        public override bool CanRead => mOriginalPropertyInfo.CanRead;
        /// <summary>
        /// Can differ from what GetSetMethod reports, since GetSetMethod comes from the original
        /// property.
        /// </summary>
        public override bool CanWrite => mCanWrite;

        /// <summary>
        /// Gets an array of the custom attributes for this property member, ignoring the <paramref name="inherit" /> parameter.
        /// </summary>
        /// <param name="inherit">This parameter is ignored for properties, because properties do not support inheritance. </param>
        /// <returns>An array that contains all the custom attributes.</returns>
        public override object[] GetCustomAttributes(bool inherit)
        {
            // Forwards inherit, so the attributes returned are those declared on the original
            // property.
            return mOriginalPropertyInfo.GetCustomAttributes(inherit);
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
            return mOriginalPropertyInfo.GetCustomAttributes(attributeType, inherit);
        }
    }
}
