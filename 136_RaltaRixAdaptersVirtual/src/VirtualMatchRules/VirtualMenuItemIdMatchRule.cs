#region Using Directives
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

/// <summary>
/// Matches a virtual menu item by its id.
/// </summary>
[Description("Virtual Menu Item ID Match Rule")]
[MatchRule(typeof(VirtualMenuItem), MatchRuleAllow.Allow)]
public class VirtualMenuItemIdMatchRule : MatchRule
{
    private TextMatchData mMenuItemId = TextMatchData.Empty;

    #region Public Properties

    /// <summary>
    /// The expected id of the menu item.
    /// </summary>
    [Description("Gets or sets the expected id of the menu item."),
    Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
    public TextMatchData MenuItemId
    {
        get { return (this.mMenuItemId); }
        set { this.mMenuItemId = value ?? TextMatchData.Empty; }
    }
    #endregion

    public override void Initialize(IControl control, ITarget target)
    {
        VirtualMenuItem menuItem = target as VirtualMenuItem;
        if (menuItem != null)
        {
            this.mMenuItemId.Text = menuItem.MenuItemId;
            this.mMenuItemId.IgnoreCase = true;
        }
    }

    public override bool IsMatch(ITarget target)
    {
        VirtualMenuItem menuItem = target as VirtualMenuItem;
        bool isMatch = menuItem != null && this.mMenuItemId.IsMatch(menuItem.MenuItemId);

        if (!isMatch && menuItem != null)
        {
            Diagnostic.Trace(TraceLevel.Info, TraceCategory.MATCHING, this.Control != null ? this.Control.Adapter : null, this.Control,
                $"{this.GetType().Name} failed for target {menuItem} - Value: {this.MenuItemId}, Target Value: {menuItem.MenuItemId}");
        }

        return (isMatch);
    }
}
