/*
 * Provides lookup, removal, expansion and hidden-count helpers over an ObjectExplorerModel tree.
 * Categories come in two shapes. Those with an empty DesignComponentId hold one child per
 * dependent design component, and those with an id belong to that design component and hold its
 * items directly. The finders walk categories in sorted order and return the first hit. The
 * hidden-count helpers keep each HiddenItemCount in step with the HiddenFromPalette flags below
 * it, and that count drives the hidden-items row and each item's hidden display.
 */
using RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Models;

public static class ObjectExplorerModelExtensions
{
    /// <summary>
    ///     Finds the model for the object explorer item based on the supplied design component id. The extension methods add
    ///     <see cref="ObjectExplorerItemModel" /> only when the design is for dependent components.
    /// </summary>
    /// <param name="model">The <see cref="ObjectExplorerModel" /> instance.</param>
    /// <param name="parentId">
    ///     <see cref="ComponentIdentity" /> of the of design component whose child is the object explorer
    ///     model being searched.
    /// </param>
    /// <param name="id">The component id.</param>
    /// <param name="type">
    ///     Category in which to search for the item model. Search is limited to all items between the
    ///     specified category and the category that follows. If unspecified, searches against all categories in the model.
    /// </param>
    /// <returns>
    ///     Item model if found; otherwise <c>null</c>.
    /// </returns>
    public static ObjectExplorerItemModel FindItem(this ObjectExplorerModel model, ComponentIdentity parentId,
        ComponentIdentity id, CategoryType type = 0)
    {
        if (ComponentIdentity.IsNullOrEmpty(parentId))
        {
            throw new ArgumentNullException(nameof(parentId));
        }

        if (ComponentIdentity.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        // CategoryType values start at 1, so the default 0 means no filter; any positive value
        // limits the search to categories of exactly that type.
        bool filterCategories = (int)type > 0;
        foreach (var category in model.Categories)
        {
            if (filterCategories && category.Type != type)
                continue;

            // An empty id marks a container of dependent design components, with each child
            // standing for one component.
            if (ComponentIdentity.IsNullOrEmpty(category.DesignComponentId))
            {
                //
                // Dependent automations, applications and forms. Find item in each dependent item
                //
                foreach (var dependentModel in category.Items)
                {
                    // A dependent node matches on DesignComponentId unless it is a self-reference;
                    // the node owned by parentId is searched below by ComponentId instead.
                    if (dependentModel.DesignComponentId == id && !dependentModel.IsSelfReference)
                    {
                        return dependentModel;
                    }

                    if (dependentModel.DesignComponentId == parentId)
                    {
                        var select = FindItemModel(dependentModel.Items, id);
                        if (select != null)
                        {
                            return select;
                        }
                    }
                }
            }
            else
            {
                //
                // Controls and factories
                //
                if (category.DesignComponentId == id)
                {
                    // The category itself stands for its design component, so a match returns the
                    // category rather than an item.
                    return category;
                }

                // Only the category owned by parentId is searched for nested items.
                if (category.DesignComponentId == parentId)
                {
                    var select = FindItemModel(category.Items, id);
                    if (select != null)
                    {
                        return select;
                    }
                }
            }
        }

        // Null when no category yields a match, including when the type filter excludes every
        // category.
        return null;
    }

    /// <summary>
    ///     Finds the <see cref="ObjectExplorerCategoryModel" /> for the design component based on the supplied design
    ///     component id.
    /// </summary>
    /// <param name="model">The <see cref="ObjectExplorerModel" /> instance.</param>
    /// <param name="designComponentId">
    ///     <see cref="ComponentIdentity" /> of the design component for which the category
    ///     <see cref="ObjectExplorerModel" /> has been created.
    /// </param>
    /// <param name="mode">Mode of the operation.</param>
    /// <returns>Instance of <see cref="ObjectExplorerCategoryModel" /> where items for the design component are created.</returns>
    public static ObjectExplorerCategoryModel FindCategory(this ObjectExplorerModel model,
        ComponentIdentity designComponentId, FindCategoryMode mode)
    {
        if (ComponentIdentity.IsNullOrEmpty(designComponentId))
        {
            throw new ArgumentNullException(nameof(designComponentId));
        }

        // The default arm covers Any and any undefined mode value, so every category is searched.
        var categories = mode switch
        {
            // Search only the dependent categories.
            FindCategoryMode.Dependent => model.Categories.Where(c => c.IsDependent),
            // Search only the self contained categories.
            FindCategoryMode.DesignComponent => model.Categories.Where(c => !c.IsDependent),
            // Search all categories.
            _ => (IEnumerable<ObjectExplorerCategoryModel>)model.Categories
        };

        foreach (var category in categories)
        {
            // For a dependent container only its direct children are checked, so a nested item's
            // id never selects it. An owned category matches on its own id.
            if (ComponentIdentity.IsNullOrEmpty(category.DesignComponentId))
            {
                // Dependent automations, applications and forms category. Find its item using the component id (design component id and component id are same).
                var item = category.Items.Where(i => i.DesignComponentId == designComponentId).FirstOrDefault();
                if (item != null)
                    return category;
            }
            else
            {
                // Other categories. Find the category instance.
                if (category.DesignComponentId == designComponentId)
                    return category;
            }
        }

        return null;
    }

    /// <summary>
    ///     Finds the <see cref="ObjectExplorerCategoryModel" /> from the item model.
    /// </summary>
    /// <param name="model">The <see cref="ObjectExplorerModel" /> instance.</param>
    /// <param name="item">Item model.</param>
    /// <returns>
    ///     Instance of <see cref="ObjectExplorerCategoryModel" /> if found; otherwise <c>null</c>.
    /// </returns>
    public static ObjectExplorerCategoryModel FindCategory(this ObjectExplorerModel model, ObjectExplorerItemModel item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        if (item is ObjectExplorerCategoryModel category)
        {
            return category;
        }

        // An ordinary item resolves through its ComponentId.ParentId; an empty ParentId makes the
        // inner FindCategory throw ArgumentNullException.
        return FindCategory(model, item.ComponentId.ParentId, FindCategoryMode.Any);
    }

    /// <summary>
    /// Returns the first hidden-items count row among the categories' direct children, in category
    /// order, or null. Deeper levels are not searched.
    /// </summary>
    public static ObjectExplorerHiddenItemsCountCategoryModel FindHiddenCategoryModel(this ObjectExplorerModel model)
    {
        foreach (var category in model.Categories)
        {
            foreach (var item in category.Items)
            {
                if (item is ObjectExplorerHiddenItemsCountCategoryModel hiddenItemsCountCategory)
                {
                    return hiddenItemsCountCategory;
                }
            }
        }

        return null;
    }

    /// <summary>
    ///     Removes the component model from the object explorer model.
    /// </summary>
    /// <param name="model">The <see cref="ObjectExplorerModel" /> instance.</param>
    /// <param name="parentId">
    ///     <see cref="ComponentIdentity" /> of the of design component whose child is the object explorer
    ///     model being removed.
    /// </param>
    /// <param name="item">Model of an object explorer item to remove.</param>
    /// <returns>true if the model of an object explorer item is removed; otherwise <c>null</c>.</returns>
    public static bool RemoveItem(this ObjectExplorerModel model, ComponentIdentity parentId,
        ObjectExplorerItemModel item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        foreach (var category in model.Categories)
        {
            // For a dependent container the parentId node only has to exist; the removal search
            // then runs over the whole container, not just that node.
            if (ComponentIdentity.IsNullOrEmpty(category.DesignComponentId))
            {
                var dependentModel = category.Items.FirstOrDefault(i => i.DesignComponentId == parentId);
                if (dependentModel == null)
                {
                    continue;
                }

                if (RemoveItem(category.Items, item))
                {
                    return true;
                }
            }
            else
            {
                // An owned category is searched only when it belongs to parentId.
                if (category.DesignComponentId != parentId)
                {
                    continue;
                }

                if (RemoveItem(category.Items, item))
                {
                    return true;
                }
            }
        }

        // Returns false when no eligible category held the item.
        return false;
    }

    /// <summary>
    /// Applies the state to the item and its entire subtree, recursively.
    /// </summary>
    public static void ExpandState(this ObjectExplorerItemModel item, bool state)
    {
        item.IsExpanded = state;
        foreach (var itemChild in item.Items)
        {
            itemChild.ExpandState(state);
        }
    }

    public static void ExpandState(this ObjectExplorerItemModel item, bool state, int level)
    {
        // level counts the item itself: 1 changes only the item, and 2 also changes its direct
        // children.
        if (level <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(level));
        }

        ExpandState(item, state, ref level);
    }

    /// <summary>
    /// Sets the state on every ancestor up to the root and leaves the item itself unchanged.
    /// </summary>
    public static void ExpandParents(this ObjectExplorerItemModel item, bool state)
    {
        while (item.Parent != null)
        {
            item = item.Parent;
            item.IsExpanded = state;
        }
    }

    /// <summary>
    /// Does nothing when the model has no hidden-items count row.
    /// </summary>
    public static void UpdateCategoryHiddenItemCount(this ObjectExplorerModel model)
    {
        var item = model.FindHiddenCategoryModel();
        if (item == null)
        {
            return;
        }

        item.UpdateHiddenItemCount();
    }

    public static void UpdateHiddenItemCount(this ObjectExplorerItemModel item)
    {
        // The count row sums hidden non-category items across its parent category's whole subtree;
        // categories, including this row, are never counted.
        if (item is ObjectExplorerHiddenItemsCountCategoryModel hiddenItemsCountCategory)
        {
            item.HiddenItemCount = CalculateHiddenItemsRecursive(hiddenItemsCountCategory.Parent, 0);
            return;
        }

        // Use recursion from the point where we are retrieving items are displayed (owned by a category that supports hidden items)
        if (item.Parent is ObjectExplorerCategoryModel category && category.SupportsHiddenItems)
        {
            // The item counts itself when it is hidden, so a hidden item with one hidden child
            // gets 2.
            item.HiddenItemCount = CalculateHiddenItemsRecursive(item, 0);
            return;
        }

        // Elsewhere only direct children count: children [hidden, visible, hidden] give 2, and
        // category children are not excluded here.
        item.HiddenItemCount = item.Items.Count(i => i.HiddenFromPalette);
    }

    /// <summary>
    /// Returns at once for a root item.
    /// </summary>
    public static void UpdateAncestralHiddenItemCount(this ObjectExplorerItemModel item)
    {
        if (item.Parent == null)
        {
            return;
        }

        // The direct parent first gets a shallow count of its hidden children and refreshes its
        // hidden-children notifications.
        item.Parent.HiddenItemCount = item.Parent.Items.Count(i => i.HiddenFromPalette);
        item.Parent.UpdateHiddenChildren();

        // The walk then climbs until the current node sits directly under a category that supports
        // hidden items, and gives that node a full subtree count. If there is no such category,
        // the walk ends at the root with no further change.
        while (item.Parent != null)
        {
            if (item.Parent is ObjectExplorerCategoryModel category && category.SupportsHiddenItems)
            {
                item.HiddenItemCount = CalculateHiddenItemsRecursive(item, 0);
                break;
            }

            item = item.Parent;
        }
    }

    private static ObjectExplorerItemModel FindItemModel(IEnumerable<ObjectExplorerItemModel> items,
        ComponentIdentity id)
    {
        // Depth-first pre-order, matching on ComponentId: a node is tested before its descendants,
        // and they are tested before its next sibling.
        foreach (var item in items)
        {
            if (item.ComponentId == id)
            {
                return item;
            }

            var model = FindItemModel(item.Items, id);
            if (model != null)
            {
                return model;
            }
        }

        return null;
    }

    private static bool RemoveItem(IList<ObjectExplorerItemModel> items, ObjectExplorerItemModel item)
    {
        // The current level is scanned by reference before any descent, so a direct child is
        // removed ahead of a deeper duplicate, and only one instance is removed.
        for (int i = 0; i < items.Count; i++)
        {
            if (!ReferenceEquals(items[i], item))
            {
                continue;
            }

            // In the shown callers the list is a model's Items, so removal raises
            // CollectionChanged and the owning item refreshes Count and its children's hidden
            // display.
            items.RemoveAt(i);
            return true;
        }

        for (int i = 0; i < items.Count; i++)
        {
            if (RemoveItem(items[i].Items, item))
            {
                return true;
            }
        }

        return false;
    }

    private static void ExpandState(ObjectExplorerItemModel item, bool state, ref int level)
    {
        if (level <= 0)
        {
            return;
        }

        item.IsExpanded = state;
        level--;
        foreach (var itemChild in item.Items)
        {
            // Each child gets its own copy of the remaining depth, so siblings do not use up each
            // other's levels. With level 2 the item and its children change, and the grandchildren
            // stop at 0.
            int childlevel = level;
            ExpandState(itemChild, state, ref childlevel);
        }
    }

    /// <summary>
    /// Threads a running counter through the tree. A null item returns the counter unchanged, and
    /// category nodes are traversed but never counted.
    /// </summary>
    private static int CalculateHiddenItemsRecursive(ObjectExplorerItemModel item, int counter)
    {
        if (item == null)
            return counter;

        if (item.HiddenFromPalette && item is not ObjectExplorerCategoryModel)
            counter++;

        foreach (var itemChild in item.Items)
        {
            counter = CalculateHiddenItemsRecursive(itemChild, counter);
        }

        return counter;
    }
}
