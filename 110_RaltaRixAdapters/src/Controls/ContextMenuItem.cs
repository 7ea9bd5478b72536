using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// This class represents an automation-ready control for a context menu item.
    /// </summary>
    [ToolboxBitmap(typeof(ContextMenuStrip))]
    public class ContextMenuItem : RaltaRix.Adapters.Controls.MenuItem
    {
        /// <summary>
        /// A <see cref="Type"/> representation of the allowed target type.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            // Makes this control attach to IContextMenuItemTarget targets instead of the type
            // chosen by MenuItem.
            return typeof(IContextMenuItemTarget);
        }
    }
}
