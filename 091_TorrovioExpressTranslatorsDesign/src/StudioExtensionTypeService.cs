/*
 * Lists the script types that count as extensions for a component. It chooses the pool of
 * candidate types from the component's parent. If the parent is an asset item, the pool is that
 * asset's script assembly. If the parent is scoped, the pool is the script types of the scoped
 * asset. Otherwise the pool is every script type. The extension evaluator then filters the pool.
 * Registered as transient for the Studio and Designer containers.
 */
namespace Torrovio.ExpressTranslators.Design;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using global::RaltaRix.DynamicMembers.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

/// <summary>
/// The Studio specific implementation of <see cref="IExtensionTypeService"/>.
/// </summary>
[Service(typeof(IExtensionTypeService), ServiceType.Transient, SupportedContainers.Studio | SupportedContainers.Designer)]
public class StudioExtensionTypeService : IExtensionTypeService
{
    private readonly IScriptTypeLoader mScriptTypeLoader;
    private readonly IExtensionEvaluator mExtensionTypeEvaluator;
    private readonly IScopedAutomationHelper mScopedAutomationHelper;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IAssetManager mAssetManager;

    public StudioExtensionTypeService(IScriptTypeLoader scriptTypeLoader, IExtensionEvaluator extensionTypeEvaluator, IScopedAutomationHelper scopedAutomationHelper, IComponentInfoService componentInfoService, IAssetManager assetManager)
    {
        this.mScriptTypeLoader = scriptTypeLoader;
        this.mExtensionTypeEvaluator = extensionTypeEvaluator;
        this.mScopedAutomationHelper = scopedAutomationHelper;
        this.mComponentInfoService = componentInfoService;
        this.mAssetManager = assetManager;
    }

    /// <summary>
    /// Gets the extension types for the specified component.
    /// </summary>
    /// <param name="component">The component to get the extension types for.</param>
    /// <returns>An array of <see cref="Type"/>s representing the extension types available for the specific <see cref="IComponent" />.</returns>
    /// <exception cref="System.ArgumentNullException">component</exception>
    public Type[] GetExtensionTypes(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        IEnumerable<Type> types;
        // Only the ParentId of this identity decides where the candidate types come from.
        global::RaltaRix.Design.ComponentIdentity componentId = this.mComponentInfoService.GetUniqueId(component);

        if (this.mAssetManager.IsAssetItem(componentId.ParentId))
        {
            var assemblyItem = this.mAssetManager.GetAssetScriptAssembly(componentId.ParentId);
            // An asset item with no script assembly returns an empty array; it does not fall back
            // to the script type loader.
            if (assemblyItem == null)
            {
                return Array.Empty<Type>();
            }
            types = assemblyItem.GetTypes();
        }
        else
        {
            // The parent id is passed as a string; when it is scoped, assetName receives the asset
            // whose script types are loaded, with true passed along as well.
            if (this.mScopedAutomationHelper.IsScoped(componentId.ParentId.ToString(), out string assetName))
            {
                types = this.mScriptTypeLoader.GetScriptTypes(assetName, true);
            }
            else
            {
                types = this.mScriptTypeLoader.GetScriptTypes();
            }
        }

        // ToArray runs the evaluator once per candidate, right here; an empty pool, or no matches,
        // gives an empty array rather than null.
        Type[] result = types.Where(t => this.mExtensionTypeEvaluator.IsExtensionForComponent(t, component)).ToArray();
        return result;
    }
}
