/*
 * Declares a checkbox target that takes all of its behaviour from CheckControl and exposes it
 * through ICheckBoxTarget, with toolbox and designer metadata attached.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets;

[ToolboxBitmap(typeof(System.Windows.Forms.CheckBox))]
[Designer("RaltaRix.Adapters.Windows.Design.CheckBoxDesigner, RaltaRix.Adapters.Windows.Design",
    "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class CheckBox : CheckControl, ICheckBoxTarget
{

}
