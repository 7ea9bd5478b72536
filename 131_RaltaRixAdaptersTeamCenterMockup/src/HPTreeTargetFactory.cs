/*
 * Builds automation targets for windows. Given a window's default target, it returns an
 * initialized HPTreeTarget only when both the window's class name and its virtual window type name
 * match the expected tree-control values. In every other case it returns null, and the caller
 * keeps its default. It also tells the virtual base factory which translator file to inject.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.TeamCenterMockup.Targets;

namespace RaltaRix.Adapters.TeamCenterMockup
{
    [TargetFactory("TeamCenterMockup Factory", "HPTree.dll", "RaltaRix.Translators.TeamCenterMockup.x64.dll")]
    public class HPTreeTargetFactory : BaseVirtualTargetFactory
    {
        private const string TEAMCENTERMOCKUP_TRANSLATOR = "RaltaRix.Translators.TeamCenterMockup.dll";
        private const string TEAMCENTERMOCKUP_TRANSLATOR_64 = "RaltaRix.Translators.TeamCenterMockup.x64.dll";
        private const string HPTREECLASSNAME = "HPTreeView";
        private const string HPTREETYPENAME = "HPTree_CONTROL";

        /// <summary>
        /// Creates a TeamCenterMockup-specific ITarget implementation based on the provided target and type.
        /// </summary>
        /// <param name="targetType">The type of the target to create.</param>
        /// <param name="defaultTarget">The default target.</param>
        [RaltaRix.TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Private)]
        public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
        {
            ITarget retval = null;

            // Only window targets carry the handle and class name that the checks below need, so
            // any other target yields null at once.
            IWindow window = defaultTarget as IWindow;
            if (window == null)
            {
                return null;
            }
            Diagnostic.TraceVerbose("TeamCenterMockup.CreateTarget called for HWND:" + window.Handle.ToString("X8"));

            String className = window.WindowClassName;

            if (className.Equals(HPTREECLASSNAME))
            {
                // A matching class name alone is not accepted; the type name reported for the
                // window must also match before a target is built.
                String typeName = GetVirtualWindowTypeName(window);
                if (typeName.Equals(HPTREETYPENAME))
                {
                    
                    // create target
                    retval = TargetContainer.CreateTarget(typeof(HPTreeTarget));
                    HPTreeTarget target = retval as HPTreeTarget;
                    if (target != null)
                    {
                        // The new target gets this window's handle, the factory's broker and
                        // invoke manager, and standard generic-event support before its virtual
                        // side is initialized.
                        target.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Standard);
                        target.InitializeVirtual();
                        Diagnostic.TraceVerbose("TeamCenterMockup.CreateTarget: HWND:" + window.Handle.ToString("X8"));
                    }
                    else
                    {
                        // Reached when the container hands back an object that is not an
                        // HPTreeTarget; retval is still returned as it is.
                        Diagnostic.TraceError("TeamCenterMockup.CreateTarget: CreateTarget failed for HWND:" + window.Handle.ToString("X8"));
                    }
                }
                else
                {
                    Diagnostic.TraceError("TeamCenterMockup.CreateTarget: Typestring not found for HWND:" + window.Handle.ToString("X8"));
                }
                
            }
            // This is null when the class name differs or the type name differs.
            return retval;
        }

        /// <summary>
        /// Gets an array of files to inject/copy for the x64 virtual translators.
        /// </summary>
        protected override FileToInject[] VirtualTranslatorFilesToInject
        {
            get
            {
                // A new single-entry array is built on every read. It names the
                // TEAMCENTERMOCKUP_TRANSLATOR file and passes the flag true.
                return new FileToInject[] { new FileToInject( TEAMCENTERMOCKUP_TRANSLATOR, true) };
            }
        }
    }
}
