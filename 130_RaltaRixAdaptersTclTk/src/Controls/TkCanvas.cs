/*
 * Exposes a Tk canvas as a control whose target must be a TkCanvasTarget, and forwards
 * GetTextItems to that target.
 */
using System;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.TclTk.Targets;
using RaltaRix.TypeManagement;
namespace RaltaRix.Adapters.TclTk.Controls
{
	[DesignerCategory("Code")]
    [ToolboxItem(false)]
	public class TkCanvas : Control
	{
        protected override Type GetAllowedTargetType()
		{
			return typeof(TkCanvasTarget);
		}

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Gets text items associated with the canvas.")]
        public string[] GetTextItems()
        {
            // VerifyTarget's result is cast with as, which yields null for any target that is not
            // a TkCanvasTarget.
            TkCanvasTarget target = VerifyTarget() as TkCanvasTarget;
            return target.GetTextItems();
        }
	}
}
