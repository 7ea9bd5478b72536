using System;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// Raised when a text control loses focus after an edit; says whether its value changed while it had focus.
    /// </summary>
    public class EndEditEventArgs : EventArgs
    {
        public EndEditEventArgs(bool isFocusValueChanged)
        {
            IsFocusValueChanged = isFocusValueChanged;
        }

        public bool IsFocusValueChanged { get; }
    }
}
