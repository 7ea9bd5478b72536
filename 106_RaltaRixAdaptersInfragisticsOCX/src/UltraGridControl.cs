/*
 * Forwards tree-view commands from this grid control to its verified target: each command asks
 * VerifyTreeViewTarget for that target cast to ITreeViewTarget and calls the matching method on
 * it.
 */
using System.ComponentModel;

using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.InfragisticsOCX;
/// <summary>
/// This control wraps the set of supported features for the UltraGrid OCX control.
/// </summary>
public class UltraGridControl : RaltaRix.Adapters.DataGrid.DataGrid
{
    #region TreeView Interface

    [MemberVisibility(MemberVisibilityLevel.Standard)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual ITreeViewTarget VerifyTreeViewTarget()
    {
        // The as-cast returns null instead of throwing when the verified target does not implement
        // ITreeViewTarget.
        return this.VerifyTarget() as ITreeViewTarget;
    }

    [MemberVisibility(MemberVisibilityLevel.Editor)]
    public virtual void CollapseAll()
    {
        ITreeViewTarget ttarget = VerifyTreeViewTarget();
        ttarget.CollapseAll();
    }

    [MemberVisibility(MemberVisibilityLevel.Editor)]
    public virtual void ExpandAll()
    {
        ITreeViewTarget ttarget = VerifyTreeViewTarget();
        ttarget.ExpandAll();
    }

 
    #endregion
}
