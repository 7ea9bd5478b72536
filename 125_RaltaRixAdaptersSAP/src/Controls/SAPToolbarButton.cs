/*
 * Adapts the generic button control for SAP toolbars: it accepts an IButtonTarget, exposes Enabled
 * as read-only and turns Focus into a call that does nothing.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.SAP.Controls
{
    /// <summary>
    /// Toolbar button for SAP.
    /// </summary>
    [ToolboxBitmap(typeof (System.Windows.Forms.Button))]
    [DesignerCategory("Code")]
    [System.ComponentModel.ToolboxItem(false)]
    public class SapToolbarButton : RaltaRix.Adapters.Controls.Button
    {
        protected override Type GetAllowedTargetType()
        {
            return typeof(IButtonTarget);
        }

        /// <summary>
        /// Hides the inherited Enabled with a getter only, so callers using this type cannot set
        /// it.
        /// </summary>
        public new bool Enabled
        {
            get { return base.Enabled; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.ProtectedMethods)]
        public override void Focus()
        {
        }
    }
}
