/*
 * Express translator service registered only for runtime containers. It repeats the null-container
 * and empty-name checks, then runs the base class's scoped-then-global scoring search unchanged.
 * With an empty name it returns false before the base class is reached.
 */
using System;
using RaltaRix;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.ExpressTranslators;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.ExpressTranslators
{
    [Service(typeof(IExpressTranslatorService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RuntimeExpressTranslatorService : BaseExpressTranslatorService
    {
        public RuntimeExpressTranslatorService(IScriptTypeLoader scriptTypeLoader, IExpressTranslatorMatchEvaluator matchEvaluator)
            : base(scriptTypeLoader, matchEvaluator)
        {
        }

        public override bool TryGetTargetType(IExpressContainer container, string nativeTypeName, string nativeVersion, out Type targetType)
        {
            if (container is null)
                throw new ArgumentNullException(nameof(container));

            if (string.IsNullOrEmpty(nativeTypeName))
            {
                targetType = null;
                return false;
            }

            return base.TryGetTargetType(container, nativeTypeName, nativeVersion, out targetType);
        }
    }
}
