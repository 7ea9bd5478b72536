/*
 * Check control target with a boolean Checked and a Windows Forms CheckState; ThreeState reports
 * whether the indeterminate state is in use, and each kind of change raises its own event.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Targets
{
    public interface ICheckControlTarget : IControlTarget
    {
        bool AutoCheck { get; }
        bool Checked { get; set; }
        CheckState CheckState { get; set; }
        bool ThreeState { get; }
        event EventHandler CheckedChanged;
        event EventHandler CheckStateChanged;
    }
}
