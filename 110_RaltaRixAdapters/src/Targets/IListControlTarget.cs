/*
 * Base list control target with a settable SelectedIndex, item text retrieval controlled by a gdi
 * flag, and change events.
 */
using System;

namespace RaltaRix.Adapters.Targets
{
    public interface IListControlTarget : IControlTarget
    {
        int SelectedIndex { get; set; }
        string[] GetItems(bool gdi);
        event EventHandler SelectedIndexChanged;
        event EventHandler Updated;
    }
}
