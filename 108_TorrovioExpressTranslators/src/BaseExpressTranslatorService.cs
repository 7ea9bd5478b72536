/*
 * Picks the script type that translates a given native type name and version. TryGetTargetType
 * gathers script types assignable to IExpressTranslatorBase, first from the container's scoped set
 * and then from all loaded scripts. For each set, GetScriptType asks the injected match evaluator
 * to score every type and keeps the highest scorer. Subclasses can override TryGetTargetType and
 * still reuse the scoring search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.ExpressTranslators;
using Torrovio.RaltaRix.Services;

namespace Torrovio.ExpressTranslators
{
    public abstract class BaseExpressTranslatorService : IExpressTranslatorService
    {
        private readonly IScriptTypeLoader mScriptTypeLoader;
        private readonly IExpressTranslatorMatchEvaluator mMatchEvaluator;

        public BaseExpressTranslatorService(IScriptTypeLoader scriptTypeLoader, IExpressTranslatorMatchEvaluator matchEvaluator)
        {
            // Initialize member variables
            mScriptTypeLoader = scriptTypeLoader;
            mMatchEvaluator = matchEvaluator;
        }

        public virtual bool TryGetTargetType(IExpressContainer container, string nativeTypeName, string nativeVersion, out Type targetType)
        {
            if (container is null)
                throw new ArgumentNullException(nameof(container));

            // A null or empty type name is reported as no match rather than an error, so the
            // evaluator, which rejects empty names, is never reached.
            if (string.IsNullOrEmpty(nativeTypeName))
            {
                targetType = null;
                return false;
            }

            IEnumerable<Type> scopedScriptTypes = (from t in mScriptTypeLoader.GetScriptTypes(container.ScopedContainerId, true)
                                                   where typeof(IExpressTranslatorBase).IsAssignableFrom(t)
                                                   select t);
            targetType = GetScriptType(container, nativeTypeName, nativeVersion, scopedScriptTypes);

            // If not found in scoped scripts - search all script types
            if (targetType != null)
            {
                return true;
            }

            // Runs only when no scoped type scored above zero, so a scoped result wins even if an
            // unscoped type would score higher.
            IEnumerable<Type> allScriptTypes = (from t in mScriptTypeLoader.GetScriptTypes()
                                                   where typeof(IExpressTranslatorBase).IsAssignableFrom(t)
                                                   select t);

            targetType = GetScriptType(container, nativeTypeName, nativeVersion, allScriptTypes);
            return targetType != null;
        }

        protected Type GetScriptType(IExpressContainer container, string nativeTypeName, string nativeVersion, IEnumerable<Type> scriptTypes)
        {
            Type targetType = null;
            // Starting at 0 means a type scoring 0 is never chosen, and null comes back when
            // nothing matches. Because the comparison is strict, the first type enumerated is kept
            // when scores are equal.
            int bestScore = 0;
            foreach (Type type in from t in scriptTypes where typeof(IExpressTranslatorBase).IsAssignableFrom(t) select t)
            {
                int matchScore = mMatchEvaluator.GetTranslatorMatchScore(container, nativeTypeName, nativeVersion, type);
                if (matchScore > bestScore)
                {
                    bestScore = matchScore;
                    targetType = type;
                }
            }
            return targetType;
        }
    }
}
