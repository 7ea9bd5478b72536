/*
 * Context menu support: a provider builds a GoContextMenuStrip for the designer control and is
 * told when the menu shows. A separate validator can say whether copy, cut and delete are allowed
 * for a block.
 */
using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
    public interface IContextMenuProvider
    {
        GoContextMenuStrip GetMenu(AutomationDesignerControl view);
        void OnShow();
    }

    /// <summary>
    /// Allows a provider to specify whether or not copy, cut, and delete actions are possible for a block. This is useful
    /// for placeholder blocks where design does not allow those actions but the blocks are not readonly (i.e. you can still
    /// get the diagnose menu item and execute that).
    /// </summary>
    public interface IContextMenuValidator
    {
        bool CanCopy { get; }
        bool CanCut { get; }
        bool CanDelete { get; }
    }
}
