/*
 * Builds the tree models used to pick a .NET type. Initialize runs once: it fills CommonTypesModel
 * from the common types loader, then reads the resolver's assemblies. It caches a model of every
 * public non-generic type, grouped into nested namespace nodes. GetModel returns that cached tree
 * or, with a filter type, scans all assemblies again for assignable types. GetCommonTypesModel
 * narrows the common types by category flags and assignability, sharing nodes with
 * CommonTypesModel rather than copying them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Automation.Design.Models;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Models;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IPickTypeService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class PickTypeService : IPickTypeService
    {
        /// <summary>
        /// Guards Initialize so that CommonTypesModel, which BuildCommonTypesModel only appends to,
        /// is never filled twice.
        /// </summary>
        private bool mInitialized;
        private Assembly[] mAssemblies;
        private PickTypeModel mAllTypesModel;
        private readonly ILogger mLogger;
        private readonly IExtendedTypeResolutionService mTypeResolutionService;
        private readonly ICommonTypesLoaderService mCommonTypesLoaderService;

        /// <summary>
        /// Filled by BuildCommonTypesModel during Initialize; the unfiltered path of
        /// GetCommonTypesModel returns this same instance.
        /// </summary>
        public PickTypeModel CommonTypesModel { get; } = new PickTypeModel();

        public PickTypeService(ILogger logger, IExtendedTypeResolutionService typeResolutionService, ICommonTypesLoaderService commonTypesLoaderService)
        {
            mLogger = logger;
            mTypeResolutionService = typeResolutionService;
            mCommonTypesLoaderService = commonTypesLoaderService;
        }

        public void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            BuildCommonTypesModel();

            // Read after BuildCommonTypesModel, which first asks the resolver to load the common
            // types model's additional assemblies.
            mAssemblies = mTypeResolutionService.GetAssemblies();
            mAllTypesModel = BuildTypeModel(null);
            mInitialized = true;
        }

        public PickTypeModel GetModel(PickTypeFilterModel filter = null)
        {
            // A filter type bypasses the cache and rebuilds the tree from every assembly on each
            // call. Without one, the cached tree is returned, which is null until Initialize has
            // run.
            if (filter?.FilterType != null)
            {
                return BuildTypeModel(filter.FilterType);
            }

            return mAllTypesModel;
        }

        public PickTypeModel GetCommonTypesModel(PickTypeFilterModel filter = null)
        {
            List<string> allowedCategories = null;
            // A null filter or the All category filter leaves allowedCategories null, so no
            // category restriction applies.
            if(filter != null && filter.CategoryFilter != CommonTypeCategoryFilter.All)
            {
                var commonTypesModel = mCommonTypesLoaderService.GetModel();
                // Without loaded categories, the whole common types model is returned and the
                // filter type is not applied either.
                if(commonTypesModel?.Categories == null)
                {
                    return CommonTypesModel;
                }

                // A category is kept when its Filter flags include every requested flag. Example:
                // requested flags A|B keep a category with A|B|C but not one with only A.
                allowedCategories = commonTypesModel.Categories
                                                    .Where(c => c.Filter.HasFlag(filter.CategoryFilter))
                                                    .Select(c => c.Name)
                                                    .ToList();
            }

            return FilterCommonTypesModel(allowedCategories, filter?.FilterType);
        }

        internal PickTypeModel FilterCommonTypesModel(IReadOnlyList<string> allowedCategories, Type filterType = null)
        {
            // With neither restriction, the shared CommonTypesModel itself is returned, so callers
            // see any later change to it.
            if (allowedCategories == null && filterType == null)
            {
                return CommonTypesModel;
            }

            var model = new PickTypeModel();

            foreach (var category in CommonTypesModel.Namespaces)
            {
                // Allowed names are compared with category display names without regard to case.
                var isCategoryAllowed = allowedCategories == null || allowedCategories.Any(c => string.Equals(c, category.DisplayName, StringComparison.OrdinalIgnoreCase));
                if (isCategoryAllowed)
                {
                    if (filterType == null)
                    {
                        // The original category node is added, not a copy.
                        model.Namespaces.Add(category);
                    }
                    else
                    {
                        // A new node holds only the assignable items. The items themselves are
                        // shared and their Parent still points at the original category;
                        // categories left empty are dropped below.
                        var namespaceNode = new PickTypeNamespaceModel() { DisplayName = category.DisplayName };
                        foreach (var item in category.Items)
                        {
                            if (item is PickTypeItemModel itemModel && filterType.IsAssignableFrom(itemModel.Type))
                            {
                                namespaceNode.Items.Add(itemModel);
                            }
                        }

                        if (namespaceNode.Items.Count > 0)
                        {
                            model.Namespaces.Add(namespaceNode);
                        }
                    }
                }
            }

            return model;
        }

        internal void AddType(PickTypeModel model, Type type)
        {
            // Skips types that are not public, are generic, have no namespace, or have a name
            // containing '<'.
            if (type.IsNotPublic || type.IsGenericType || type.Namespace == null || type.Name.IndexOf("<", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }

            // Example: type Alpha in namespace Beta.Gamma.Delta goes under root node Beta, then
            // sub nodes Gamma and Delta, as item Alpha.
            var namespaceParts = type.Namespace.Split('.');

            var node = model.Namespaces.FirstOrDefault(n => n.DisplayName == namespaceParts[0]);
            if (node == null)
            {
                node = new PickTypeNamespaceModel() { DisplayName = namespaceParts[0] };
                model.Namespaces.Add(node);
            }

            foreach (var namespacePart in namespaceParts.Skip(1))
            {
                node = GetSubNamespaceNode(node, namespacePart);
            }

            // A second type with the same simple name in the same namespace node is not added, so
            // the first one seen stays.
            var exists = node.Items.Any(i => i.DisplayName == type.Name);
            if (exists)
            {
                return;
            }

            node.Items.Add(new PickTypeItemModel() { DisplayName = type.Name, Type = type, Parent = node });
        }

        internal PickTypeNamespaceModel GetSubNamespaceNode(PickTypeNamespaceModel node, string name)
        {
            // Reuses an existing child only if it is a namespace node. A type item with the same
            // display name does not match, and a new namespace node is added beside it.
            if (node.Items.FirstOrDefault(n => n.DisplayName == name) is PickTypeNamespaceModel existing)
            {
                return existing;
            }

            var subNode = new PickTypeNamespaceModel() { DisplayName = name, Parent = node };
            node.Items.Add(subNode);

            return subNode;
        }

        internal PickTypeModel BuildTypeModel(Type filterType)
        {
            var model = new PickTypeModel();
            // mAssemblies must have been set by Initialize before this runs.
            foreach (var assembly in mAssemblies)
            {
                try
                {
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        if (filterType == null || filterType.IsAssignableFrom(type))
                        {
                            AddType(model, type);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing assembly is logged and the loop goes on. Types already added from
                    // it stay, and the other assemblies are still scanned.
                    mLogger.LogWarning<PickTypeService>(StudioLoggerConsts.AUTOMATION_DESIGN, ex, "Unable to load types for assembly: " + assembly?.GetName() + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }

            return model;
        }

        internal void BuildCommonTypesModel()
        {
            var commonTypesModel = mCommonTypesLoaderService.GetModel();
            if(commonTypesModel == null)
            {
                return;
            }

            // Additional assemblies are loaded before any category item is resolved below.
            LoadAdditionalAssemblies(commonTypesModel);

            if(commonTypesModel.Categories == null)
            {
                return;
            }

            foreach (var category in commonTypesModel.Categories)
            {
                var categoryNode = new PickTypeNamespaceModel() { DisplayName = category.Name };

                foreach (var item in category.Items)
                {
                    // Type.GetType is tried first with the item's type name; only when it returns
                    // null is the resolver asked, with the item's assembly name.
                    var type = Type.GetType(item.Type);
                    if(type == null)
                    {
                        try
                        {
                            type = mTypeResolutionService.GetType(item.Type, new AssemblyName(item.Assembly), true, true);
                        }
                        catch (Exception ex)
                        {
                            // A resolution failure is logged and leaves type null, so the item is
                            // skipped below.
                            mLogger.LogWarning<PickTypeService>(StudioLoggerConsts.AUTOMATION_DESIGN, ex, "Unable to load types for assembly: " + item.Assembly + Environment.NewLine + Environment.NewLine + ex.Message);
                        }
                    }

                    if (type == null)
                    {
                        continue;
                    }

                    var itemNode = new PickTypeItemModel() { DisplayName = item.DisplayName, Type = type, Parent = categoryNode };
                    categoryNode.Items.Add(itemNode);
                }

                // Categories where no item resolved are left out of CommonTypesModel.
                if (categoryNode.Items.Count > 0)
                {
                    CommonTypesModel.Namespaces.Add(categoryNode);
                }
            }
        }

        internal void LoadAdditionalAssemblies(CommonTypesModel model)
        {
            if(model.AdditionalAssemblies == null)
            {
                return;
            }

            // Each assembly name is loaded on its own; a bad name or a failed load is logged and
            // the rest continue.
            foreach (var item in model.AdditionalAssemblies)
            {
                try
                {
                    var assemblyName = new AssemblyName(item);
                    mTypeResolutionService.GetAssemblyWrapper(assemblyName, true);
                }
                catch (Exception ex)
                {
                    mLogger.LogWarning<PickTypeService>(StudioLoggerConsts.AUTOMATION_DESIGN, ex, "Unable to load assembly: " + item + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }
        }
    }
}
