using System;
namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Represents a tool strip menu item that can be selected from a list.
    /// </summary>
    public interface ISelectableToolStripMenuItem {
        /// <summary>
        ///   Performs any work to make this ToolStripItem selected.
        /// </summary>
        void PerformSelect();

        /// <summary>
        ///   Occurs whne the tool strip has been selected.
        /// </summary>
        event EventHandler ItemSelected;
    }
}
