/*
 * Represents a top-level group in the explorer tree whose children are component item models.
 * Categories sort among themselves by the numeric value of their CategoryType and ahead of
 * ordinary items. They show a child count only for dependent automation, application and form
 * groups, and they read auto-expansion from an attribute on the enum member.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.ObjectExplorer.Models;

[DebuggerDisplay("{Name,nq}, Dependent = {IsDependent}, Count = {Items.Count}")]
public class ObjectExplorerCategoryModel : ObjectExplorerItemModel
{
    /// <summary>
    /// Cache for IsAutoExpandable; mIsExpandableSet marks it as filled, so a later change to Type
    /// is not reflected.
    /// </summary>
    private bool mIsExpandable;
    private bool mIsExpandableSet;

    public ObjectExplorerCategoryModel()
    {
    }

    public ObjectExplorerCategoryModel(ComponentIdentity designComponentId)
        : base(designComponentId)
    {
    }

    public CategoryType Type { get; set; }

    public bool IsDependent { get; set; }

    public bool DesignComponentsOnly { get; set; }

    /// <summary>
    /// Hidden-items count rows are not real children, so a category holding only that row reports
    /// 0.
    /// </summary>
    public override int Count => Items.Count(i => !(i is ObjectExplorerHiddenItemsCountCategoryModel));

    public override Visibility CountVisibility
    {
        get
        {
            if (this.IsDependent)
            {
                if (this.Type.In(CategoryType.Automations, CategoryType.Applications, CategoryType.Forms))
                {
                    if (this.Count > 0)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return Visibility.Collapsed;
        }
    }

    public override bool IsAutoExpandable
    {
        get
        {
            if (!this.mIsExpandableSet)
            {
                // Reflection finds the enum field by name, and a missing attribute means
                // auto-expandable, so of the shown values only Factories yields false.
                var members = typeof(CategoryType).GetMember(this.Type.ToString());
                var attribute = members.Length > 0
                                    ? members[0].GetCustomAttribute<ObjectExplorerCategoryAttribute>(false)
                                    : null;
                this.mIsExpandable = attribute == null || attribute.AutoExpandable;
                this.mIsExpandableSet = true;
            }

            return this.mIsExpandable;
        }
    }

    public bool SupportsHiddenItems { get; set; }

    public override bool ContainsHiddenChildren => this.SupportsHiddenItems && base.ContainsHiddenChildren;

    public bool IsGlobals => this.Type.In(CategoryType.Globals, CategoryType.AssetGlobals);

    /// <summary>
    /// Any non-category item sorts after every category. Two categories compare by Type, so Forms
    /// (3) comes before Controls (4).
    /// </summary>
    protected override int Compare(ObjectExplorerItemModel other)
    {
        if (!(other is ObjectExplorerCategoryModel category))
        {
            return -1;
        }

        return this.Type.CompareTo(category.Type);
    }
}
