/*
 * Defines a form control that accepts only an IMdiChildTarget and is hidden from the toolbox,
 * opening in the designer's code view.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using RaltaRix;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    [ToolboxBitmap(typeof(System.Windows.Forms.MdiClient)), DesignerCategory("Code"),
    ToolboxItem(false)]
    public class MdiChild : FormBase
    {
        /// <summary>
        /// Names the single target interface this form accepts, through FormBase's override hook.
        /// </summary>
        protected override System.Type GetAllowedTargetType()
        {
            return typeof(IMdiChildTarget);
        }
    }
}
