/*
 * Lists the script types that act as extensions for a component at runtime. It first picks the
 * pool of script types from the component's scope. It then keeps only the types the extension
 * evaluator accepts for that component and returns them as an array.
 */
using System;
using System.Linq;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.DynamicMembers.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Core.ComponentServices;

namespace Torrovio.ExpressTranslators 
{
    [Service(typeof(IExtensionTypeService), ServiceType.Transient, SupportedContainers.Runtime)]
    public class RuntimeExtensionTypeService : IExtensionTypeService
    {
        private readonly IScriptTypeLoader mScriptTypeLoader;
        private readonly IExtensionEvaluator mExtensionTypeEvaluator;
        private readonly IScopedAutomationHelper mScopedAutomationHelper;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IContextHelperService mContextHelper;

        public RuntimeExtensionTypeService(IScriptTypeLoader scriptTypeLoader, IExtensionEvaluator extensionTypeEvaluator, IScopedAutomationHelper scopedAutomationHelper, IComponentInfoService componentInfoService, IContextHelperService contextHelper)
        {
            mScriptTypeLoader = scriptTypeLoader;
            mExtensionTypeEvaluator = extensionTypeEvaluator;
            mScopedAutomationHelper = scopedAutomationHelper;
            mComponentInfoService = componentInfoService;
            mContextHelper = contextHelper;

        }

        public Type[] GetExtensionTypes(IComponent component)
        {
            if (component is null)
                throw new ArgumentNullException(nameof(component));

            var componentUID = mComponentInfoService.GetUniqueId(component);
            // The scoped pool is used only outside a context instance and when the component's
            // parent id is scoped. In that case the key returned by IsScoped selects that scope's
            // script types.
            if (!mContextHelper.IsContextInstance() && mScopedAutomationHelper.IsScoped(componentUID.ParentId.ToString(), out string activityMapKey))
            {
                // Unlike the translator search, a scoped component never falls back to all script
                // types, so an extension that exists only in the global set is not found for it.
                var scopedExtensions = mScriptTypeLoader.GetScriptTypes(activityMapKey, true);
                return scopedExtensions.Where(t => mExtensionTypeEvaluator.IsExtensionForComponent(t, component)).ToArray();
            }
            else
            {
                // Every loaded script type is tested, so each call makes one evaluator check per
                // type.
                var extensions = mScriptTypeLoader.GetScriptTypes();
                return extensions.Where(t => mExtensionTypeEvaluator.IsExtensionForComponent(t, component)).ToArray();
            }
        }

    }
}
