/*
 * Holds one message sent from the translator to the adapter: a window handle, an opaque document
 * value, a document id and a timestamp. The constructor sets each field to an empty value
 * (IntPtr.Zero, null, 0 and DateTime.MinValue), so any field the parser does not fill reads as
 * that default.
 */
using System;
using RaltaRix.Adapters.Windows;
namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// Message format for documents sent from translator to adapter
    /// </summary>
    internal class IETranslatorIpcMessage : IWindowCustomIpcMessage
    {
        #region IWindowCustomIpcMessage Members

        /// <summary>
        /// Gets or sets the window.
        /// </summary>
        /// <value>The window.</value>
        public IntPtr WindowHandle { get; set; }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        /// <value>The document.</value>
        public object Document { get; set; }

        /// <summary>
        /// Numeric id of the document, which the parser copies from the event data.
        /// </summary>
        public uint DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IETranslatorIpcMessage"/> class.
        /// </summary>
        public IETranslatorIpcMessage()
        {
            WindowHandle = IntPtr.Zero;
            Document = null;
            DocumentId = 0;
            Timestamp = DateTime.MinValue;
        }
        #endregion
    }
}
