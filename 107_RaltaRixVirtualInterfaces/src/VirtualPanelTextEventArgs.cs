/*
 * Immutable event data pairing a panel's text with its index, matching the text and panelIndex
 * pair that SetPanelText on IVirtualStatusBar takes.
 */
using System;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// Provides data for the virtual panel text event.
    /// </summary>
    public class VirtualPanelTextEventArgs: EventArgs
    {
        /// <summary>
        /// The text
        /// </summary>
        private readonly String mText;

        /// <summary>
        /// The index of the modified panel.
        /// </summary>
        private readonly Int32 mIndex;

        /// <summary>
        /// Initial the VirtualPanelTextEventArgs object.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="index">The index.</param>
        public VirtualPanelTextEventArgs(String text, Int32 index)
        {
            // No validation happens here: text may be null and index may be any Int32, including
            // negative values. Both are stored as given and never change afterwards, because the
            // fields are readonly.
            mText = text;
            mIndex = index;
        }

        #region Properties

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public String Text
        {
            get { return mText; }
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        public Int32 Index
        {
            get { return mIndex; }
        }    

        #endregion
    }
}
