#region Using Directives
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

/// <summary>
/// Matches a virtual menu item by its path.
/// </summary>
[Description("Virtual Menu Item Path Match Rule")]
[MatchRule(typeof(VirtualMenuItem), MatchRuleAllow.Allow)]
public class VirtualMenuItemPathMatchRule : MatchRule
{
    private TextMatchData mMenuItemPath = TextMatchData.Empty;

    #region Public Properties

    /// <summary>
    /// The expected path of the menu item.
    /// </summary>
    [Description("Gets or sets the expected path of the menu item."),
    Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
    public TextMatchData MenuItemPath
    {
        get { return (this.mMenuItemPath); }
        set { this.mMenuItemPath = value ?? TextMatchData.Empty; }
    }
    #endregion

    public override void Initialize(IControl control, ITarget target)
    {
        VirtualMenuItem menuItem = target as VirtualMenuItem;
        if (menuItem != null)
        {
            this.mMenuItemPath.Text = menuItem.Path;
            this.mMenuItemPath.IgnoreCase = true;
        }
    }

    public override bool IsMatch(ITarget target)
    {
        VirtualMenuItem menuItem = target as VirtualMenuItem;
        bool isMatch = menuItem != null && this.mMenuItemPath.IsMatch(menuItem.Path);

        if (!isMatch && menuItem != null)
        {
            Diagnostic.Trace(TraceLevel.Info, TraceCategory.MATCHING, this.Control != null ? this.Control.Adapter : null, this.Control,
                $"{this.GetType().Name} failed for target {menuItem} - Value: {this.MenuItemPath}, Target Value: {menuItem.Path}");
        }

        return (isMatch);
    }
}
