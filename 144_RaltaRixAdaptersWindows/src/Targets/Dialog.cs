using RaltaRix.Adapters.Targets;
using Torrovio.Interop;
using Torrovio.Memory;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
    /// <summary>
    /// Provides High-level details about a Windows Dialog.
    /// </summary>
    [System.ComponentModel.Designer("RaltaRix.Adapters.Windows.Design.DialogDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class Dialog : Form, IDialogTarget
    {
    }
}
