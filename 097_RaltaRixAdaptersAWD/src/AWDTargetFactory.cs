/*
 * Checks whether a target found as a window is an AWD form and, if so, replaces it with an
 * AWDFormTarget bound to that window; in every other case it returns null. It also supplies the
 * translator file to inject.
 */
using System;
using RaltaRix.Adapters.AWD.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.AWD
{
    /// <summary>
    /// Class AWDTargetFactory.
    /// </summary>
    /// <DocLink file="Adapter_SDK.htm" path="TargetFactories/TargetFactory[@name='AWD Factory']/*" />

    [TargetFactory("AWD Factory", "awdcont.dll", TextMatchMode.Simple, new string[] { AWD_TRANSLATOR_32 })]
    public class AWDTargetFactory : BaseVirtualTargetFactory
    {
        protected const string AWD_TRANSLATOR = "RaltaRix.Translators.AWD.dll";
        // The attribute lists this 32-bit name, while VirtualTranslatorFilesToInject returns
        // AWD_TRANSLATOR.
        protected const string AWD_TRANSLATOR_32 = "RaltaRix.Translators.AWD.x32.dll";
        protected const string awdFrameTypeName = "AWDCONT_FRAME";
        
        /// <exclude />
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
        {
            //instantiate the best matching target type
            var window = defaultTarget as IWindow;
            // Any default target that is not an IWindow is declined with null.
            if (window == null)
                return null;
            if (window.WindowType != WindowType.MSISAM)
                return null; //Only handle IAM AWD forms.

            //Verify that this is an AWD IAM Form
            var typeName = GetVirtualWindowTypeName(window);
            // string.Equals here is ordinal and case-sensitive, so the type name must match
            // AWDCONT_FRAME exactly.
            if (!typeName.Equals(awdFrameTypeName))
                return null; //Not an AWD Form

            AWDFormTarget target = (AWDFormTarget)TargetContainer.CreateTarget(typeof(AWDFormTarget));
            // Binds the new target to the matched window's handle, using this factory's
            // VirtualBroker and InvokeManager.
            target.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Single);
            return target;
        }

        /// <inheritdoc />
        protected override FileToInject[] VirtualTranslatorFilesToInject
        {
            get
            {
                // Builds a new one-element array on every get.
                return new FileToInject[]
                {
                    new FileToInject(AWD_TRANSLATOR, true)
                };
            }
        }
    }
}
