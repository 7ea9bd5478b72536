/*
 * Wraps a reflected method so it appears under a supplied name and runs against a component found
 * by automation id rather than against a fixed target object. Invoke ignores the target passed in.
 * On every call it resolves the live component through the component index service, then forwards
 * to the wrapped method. All other reflection members forward directly to the wrapped MethodInfo.
 * Two instances match when their automation ids are equal, whatever their names.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation
{
    public class EntryPointMethodInfo : DynamicMethodInfo
    {
        private readonly MethodInfo mMethodInfo;
        private readonly string mMethodName;
        private readonly IComponentIndexService mComponentIndexService;

        /// <summary>
        /// All four arguments are required. The component index service is resolved once here and
        /// reused by every Invoke.
        /// </summary>
        public EntryPointMethodInfo(MethodInfo methodInfo, string methodName, ComponentIdentity automationId, IServiceProvider serviceProvider)
        {
            mMethodInfo = methodInfo ?? throw new ArgumentNullException("methodInfo");
            if (string.IsNullOrEmpty(methodName)) throw new ArgumentNullException("methodName");
            if (ComponentIdentity.IsNullOrEmpty(automationId)) throw new ArgumentNullException("automationId");
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");

            mMethodName = methodName;
            EntryPointAutomationId = automationId;
            mComponentIndexService = serviceProvider.GetService<IComponentIndexService>(true);
        }

        public RaltaRix.Design.ComponentIdentity EntryPointAutomationId { get; }

        /// <summary>
        /// AliasName and Name both return the supplied method name, not the wrapped method's own
        /// name.
        /// </summary>
        public override string AliasName
        {
            get { return mMethodName; }
        }

        /// <summary>
        /// matchName is ignored. Any MethodInfo that is not an EntryPointMethodInfo gives false; an
        /// EntryPointMethodInfo matches when its automation id equals this one, even if the names
        /// differ.
        /// </summary>
        public override bool Matches(MethodInfo methodInfo, bool matchName = true)
        {
            var epo = methodInfo as EntryPointMethodInfo;
            if ((EntryPointMethodInfo)null != epo)
            {
                return epo.EntryPointAutomationId == EntryPointAutomationId;
            }

            return false;
        }

        public override string Name
        {
            get
            {
                return mMethodName;
            }
        }

        /// <summary>
        /// The obj argument is not used; the instance is looked up by automation id at call time.
        /// As a result, whatever component the index returns at that moment receives the call.
        /// </summary>
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
        {
            IComponent component = mComponentIndexService.GetInstance(EntryPointAutomationId);
            return mMethodInfo.Invoke(component, invokeAttr, binder, parameters, culture);
        }

        public override Type ReturnType
        {
            get { return mMethodInfo.ReturnType; }
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return mMethodInfo.GetCustomAttributes(inherit);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return mMethodInfo.GetCustomAttributes(attributeType, inherit);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return mMethodInfo.IsDefined(attributeType, inherit);
        }

        public override ParameterInfo[] GetParameters()
        {
            return mMethodInfo.GetParameters();
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return mMethodInfo.GetMethodImplementationFlags();
        }

        public override MethodInfo GetBaseDefinition()
        {
            return mMethodInfo.GetBaseDefinition();
        }

        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get { return mMethodInfo.ReturnTypeCustomAttributes; }
        }

        public override Type DeclaringType
        {
            get { return mMethodInfo.DeclaringType; }
        }

        public override Type ReflectedType
        {
            get { return mMethodInfo.ReflectedType; }
        }

        public override RuntimeMethodHandle MethodHandle
        {
            get { return mMethodInfo.MethodHandle; }
        }

        public override MethodAttributes Attributes
        {
            get { return mMethodInfo.Attributes; }
        }
    }
}
