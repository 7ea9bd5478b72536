/*
 * Wraps a panel target, restricted to IPanelTarget, and adds InvokeMenuItem. InvokeMenuItem works
 * only when the verified target also implements IContextMenuPanelTarget.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	[ToolboxBitmap(typeof(System.Windows.Forms.Panel))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class Panel : Control
	{
		#region Overridden base Methods
		protected override System.Type GetAllowedTargetType()
		{
			return typeof(IPanelTarget);
		}

        [Description("Invokes the context menu item defined on the Panel. Applies only to specific type of Java Panel.")]
        public void InvokeMenuItem(string menu)
        {
            // The as-cast in VerifyContextMenuPanelTarget returns null for a panel target without
            // context menu support, and that null becomes the exception below. The menu string is
            // passed through unchanged.
            IContextMenuPanelTarget target = VerifyContextMenuPanelTarget() as IContextMenuPanelTarget;
            if (target == null)
            {
                throw new Exception("Unsupported method: The method InvokeMenuItem works only for specific type of Java Panel.");
            }

            target.InvokeMenuItem(menu);
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected virtual IContextMenuPanelTarget VerifyContextMenuPanelTarget()
		{
			return VerifyTarget() as IContextMenuPanelTarget;
		}

		#endregion
	}
}
