using System;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// Raised when a form loses focus: how long it had it, its text then, and the key of its control.
    /// </summary>
    public class FormLostFocusEventArgs : EventArgs
    {
        public FormLostFocusEventArgs(long duration, string text, string key)
        {
            Duration = duration;
            Text = text;
            Key = key;
        }

        public long Duration { get; }

        public string Text { get; }

        public string Key { get; }
    }
}
