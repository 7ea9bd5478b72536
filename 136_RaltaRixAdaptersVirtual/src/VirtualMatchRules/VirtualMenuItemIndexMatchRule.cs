#region Using Directives
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

/// <summary>
/// Matches a virtual menu item by its index among the items of its parent.
/// </summary>
[Description("Virtual Menu Item Index Match Rule")]
[MatchRule(typeof(VirtualMenuItem), MatchRuleAllow.Allow)]
public class VirtualMenuItemIndexMatchRule : MatchRule
{
    private int mIndex = -1;

    #region Public Properties

    /// <summary>
    /// The expected index among the items of its parent of the menu item.
    /// </summary>
    [Description("Gets or sets the expected index of the menu item among the items of its parent.")]
    public int Index
    {
        get { return (this.mIndex); }
        set { this.mIndex = value; }
    }
    #endregion

    public override void Initialize(IControl control, ITarget target)
    {
        VirtualMenuItem menuItem = target as VirtualMenuItem;
        if (menuItem != null)
        {
            this.mIndex = menuItem.Index;
        }
    }

    public override bool IsMatch(ITarget target)
    {
        VirtualMenuItem menuItem = target as VirtualMenuItem;
        bool isMatch = menuItem != null && this.mIndex >= 0 && menuItem.Index == this.mIndex;

        if (!isMatch && menuItem != null)
        {
            Diagnostic.Trace(TraceLevel.Info, TraceCategory.MATCHING, this.Control != null ? this.Control.Adapter : null, this.Control,
                $"{this.GetType().Name} failed for target {menuItem} - Value: {this.Index}, Target Value: {menuItem.Index}");
        }

        return (isMatch);
    }
}
