using System.ComponentModel;
using System.Drawing;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
    /// This target represents a RadioButton on a Virtual Win32 window.
    ///</summary>
    ///<remarks></remarks>
    /// <!--IPC:True-->
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.RadioButton))]
    [System.ComponentModel.Designer("RaltaRix.Adapters.Virtual.Design.VirtualRadioButtonDesigner,RaltaRix.Adapters.Virtual.Design",
         "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualRadioButton : VirtualCheckControl,
        IRadioButtonTarget
    {
    }
}
