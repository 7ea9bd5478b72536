/*
 * Adapts a button target. The class adds no members of its own and differs from SapControl only in
 * reporting IButtonTarget as its allowed target type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.SAP.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Extensions;

namespace RaltaRix.Adapters.SAP.Controls
{
    /// <summary>
    /// SapButton exposes interface and behavior of SAP button element.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.Button))]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class SapButton : SapControl
    {
        protected override Type GetAllowedTargetType()
        {
            return typeof(IButtonTarget);
        }
    }
}
