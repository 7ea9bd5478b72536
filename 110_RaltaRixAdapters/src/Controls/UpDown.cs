/*
 * Declares a control that accepts only IUpDownTarget targets and is hidden from the toolbox, where
 * it would otherwise appear with the NumericUpDown bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
    [ToolboxBitmap(typeof(System.Windows.Forms.NumericUpDown))]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class UpDown: Control
    {
        /// <summary>
        /// Gets the type of the required target.
        /// </summary>
        /// <value>The type of the required target.</value>
        protected override Type GetAllowedTargetType()
        {
            return typeof (IUpDownTarget);
        }
    }
}
