/*
 * Immutable event data: the text passed to the constructor is stored in a readonly field and only
 * read back through Text.
 */
using System;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Contains the text used in a Cut, Copy, or Paste action with a text box.
    /// </summary>
    public sealed class CutCopyPasteEventArgs : EventArgs
    {
        private readonly string mText;

        /// <summary>
        /// Initializes a new instance of CutCopyPasteEventArgs class.
        /// </summary>
        /// <param name="text"></param>
        public CutCopyPasteEventArgs(string text)
        {
            mText = text;
        }

        /// <summary>
        /// Gets the text value.
        /// </summary>
        public string Text { [System.Diagnostics.DebuggerStepThrough] get { return mText; } }
    }
}
