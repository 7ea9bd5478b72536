/*
 * Design-time helpers for express translator targets. One method asks a target for the type name
 * of its designer; the other scans an assembly for public interfaces derived from a given base
 * type. Neither method uses the injected script services; both work only on their arguments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.RaltaRix;
using RaltaRix.ExpressTranslators;
using RaltaRix.Adapters.ExpressTranslators;
using Torrovio.Scripting.Design.Services;

namespace Torrovio.ExpressTranslators.Design
{
    [Service(typeof(IExpressTranslatorDesignService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ExpressTranslatorDesignService : IExpressTranslatorDesignService
    {
        private readonly IScriptService mScriptService;
        private readonly IExpressTranslatorScriptProvider mScriptProvider;
        private readonly IExpressTranslatorMatchEvaluator mMatchEvaluator;

        public ExpressTranslatorDesignService(IScriptService scriptService,
                                              IExpressTranslatorScriptProvider scriptProvider,
                                              IExpressTranslatorMatchEvaluator matchEvaluator)
        {
            this.mScriptService = scriptService;
            this.mScriptProvider = scriptProvider;
            this.mMatchEvaluator = matchEvaluator;
        }

        public bool TryGetTargetDesignerTypeName(ITarget target, out string designerTypeName)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            designerTypeName = null;

            // Targets that are not IExpressTranslatorBase yield false with designerTypeName left
            // null. Otherwise the target's own answer decides both the result and the out value.
            if (!(target is IExpressTranslatorBase ExpressTarget)) return false;

            if (!ExpressTarget.TryGetTargetDesignerTypeName(out designerTypeName))
            {
                return false;
            }

            return true;
        }

        public List<Type> ExpressTargetInterfaceTypes(string typeProviderAssembly, Type baseType)
        {
            var interfaces = new List<Type>();
            Assembly typeProviderTargetsAssembly = null;
            try
            {
                // A load failure is published as a diagnostic rather than thrown. The assembly
                // stays null, so the method returns an empty list.
                typeProviderTargetsAssembly = Assembly.Load(typeProviderAssembly);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }

            if (typeProviderTargetsAssembly != null)
            {
                var types = typeProviderTargetsAssembly.GetTypes();
                foreach (var type in types)
                {
                    // The base type itself is excluded. For a base interface IX, only its public
                    // interface descendants are returned, and classes implementing IX are never
                    // included.
                    if (type.IsInterface && type.IsPublic &&
                        type != baseType &&
                        baseType.IsAssignableFrom(type))
                    {
                        interfaces.Add(type);
                    }
                }
            }

            return interfaces;
        }
    }
}
