/*
 * Builds a tree-and-grid target for native windows of the "CIS ICL Container" class whose virtual
 * type reports as a tree, and returns null for every other window. CreateTarget runs the cheap
 * local checks first (is a window, is native, real class name matches) and only then asks for the
 * virtual type name. A matching window gets a CnrTreeTarget from the target container, which is
 * initialized and then connected to the broker. Initialize adds the translator assembly as a file
 * reference, and VirtualTranslatorFilesToInject lists the same translator for injection.
 */
using Microsoft.Win32;
using RaltaRix.Adapters.GalsaZa.Targets;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;
using System;

namespace RaltaRix.Adapters.GalsaZa
{
    [TargetFactory("CIS Container Control Factory", "KIPCZCNR.dll", "RaltaRix.Translators.GalsaZa.KipCzCnr.x32.dll")]
    public class CISContainerFactory : BaseVirtualTargetFactory
    {
        private const string CIS_CNR_TRANSLATOR = "RaltaRix.Translators.GalsaZa.KipCzCnr.dll";
        private const string CIS_CNR_TRANSLATOR_32 = "RaltaRix.Translators.GalsaZa.KipCzCnr.x32.dll";

        private const string CnrTreeType = "CnrTree_CONTROL";
        private const string CntrClassName = "CIS ICL Container";

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
        {
            // Stays null when the class name matches but the virtual type is not the tree type, so
            // such windows also yield no target.
            ITarget target = null;

            //determine if a valid target
            var window = defaultTarget as IWindow;
            if (window == null)
                return null;

            if (window.WindowType != WindowType.Native)
                return null;

            //Only work with the Native windows types
            string name = window.RealWindowClassName;
            // Equals here is an ordinal, case-sensitive compare, so a class name that differs only
            // in case is rejected.
            if(!name.Equals(CntrClassName))
            {
              return null;
            }

            //check if is ICL Container handled here
            string virtualTypeName = GetVirtualWindowTypeName(window);
            if (virtualTypeName.Equals(CnrTreeType))
            {
                target = TargetContainer.CreateTarget(typeof(CnrTreeTarget));
                var cnrTreeTarget = target as CnrTreeTarget;
                if (cnrTreeTarget != null)
                {
                    // InitializeVirtual builds its proxies from mUri and the helper's invoke
                    // manager, which it expects to be ready, so it is called only after
                    // Initialize.
                    cnrTreeTarget.Initialize(window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.MessagesAndControlsChanged);
                    cnrTreeTarget.InitializeVirtual();
                }
            }
            return target;
        }

        public override void Initialize(ITarget target)
        {
            base.Initialize(target);

            //Always inject the logic thats calls the Translator.Always injected but loaded from GAC on Remote
            Adapter.AddFileReference(RaltaRix.PathEx.FixAssemblyName(CIS_CNR_TRANSLATOR, false));
        }

        protected override FileToInject[] VirtualTranslatorFilesToInject
        {
            get
            {
                FileToInject[] files = {
                    new FileToInject(CIS_CNR_TRANSLATOR, true)
                };
                return files;
            }
        }


    }
}
