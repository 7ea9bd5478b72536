/*
 * Finds the script Type for a native type name and version. It first searches the script assembly
 * of the asset that scopes the container. When that search finds nothing, or does not apply, it
 * falls back to the base service's lookup. Registered as a singleton for both the Studio and
 * Designer containers.
 */
namespace Torrovio.ExpressTranslators.Design;

using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using global::RaltaRix.ExpressTranslators;
using global::RaltaRix.Adapters.ExpressTranslators;

/// <summary>
/// Implementation of <see cref="IExpressTranslatorService"/> for use with the Torrovio.Studio.
/// </summary>
/// <seealso cref="Torrovio.ExpressTranslators.BaseExpressTranslatorService" />
[Service(typeof(IExpressTranslatorService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
public class StudioExpressTranslatorService : BaseExpressTranslatorService
{
    private readonly IAssetManager mAssetManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="StudioExpressTranslatorService"/> class.
    /// </summary>
    /// <param name="scriptTypeLoader">The script type loader.</param>
    /// <param name="matchEvaluator">The match evaluator.</param>
    /// <param name="assetManager">The asset manager.</param>
    public StudioExpressTranslatorService(IScriptTypeLoader scriptTypeLoader, IExpressTranslatorMatchEvaluator matchEvaluator, IAssetManager assetManager)
        : base(scriptTypeLoader, matchEvaluator)
    {
        this.mAssetManager = assetManager;
    }

    public override bool TryGetTargetType(IExpressContainer container, string nativeTypeName, string nativeVersion, out Type targetType)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }
        // An empty name returns false straight away, without trying the base lookup.
        if (string.IsNullOrEmpty(nativeTypeName))
        {
            targetType = null;
            return false;
        }

        // A null, empty or whitespace-only scoped id skips the asset search entirely.
        if (!string.IsNullOrWhiteSpace(container.ScopedContainerId))
        {
            global::RaltaRix.Design.ComponentIdentity parentId = new global::RaltaRix.Design.ComponentIdentity(container.ScopedContainerId);
            // Only a parent that is an asset item has an asset script assembly; any other parent
            // goes straight to the base lookup.
            if (mAssetManager.IsAssetItem(parentId))
            {
                Torrovio.RaltaRix.Services.IAssembly assemblyItem = this.mAssetManager.GetAssetScriptAssembly(parentId);
                // A missing assembly, or a null list of types, falls through to the base lookup
                // rather than failing.
                IEnumerable<Type> types = assemblyItem?.GetTypes();
                if (types != null)
                {
                    // When GetScriptType returns null, the base call below assigns targetType
                    // again, so the null from here is never returned.
                    targetType = base.GetScriptType(container, nativeTypeName, nativeVersion, types);
                    if (targetType != null)
                    {
                        return true;
                    }
                }
            }
        }

        return base.TryGetTargetType(container, nativeTypeName, nativeVersion, out targetType);
    }
}
