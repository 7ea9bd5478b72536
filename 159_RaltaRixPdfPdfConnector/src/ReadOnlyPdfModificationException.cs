using System;

namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// Exception thrown when code attempts to modify a read only PDF document.
    /// </summary>
    public class ReadOnlyPdfModificationException : Exception
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyPdfModificationException"/> class.
        /// </summary>
        /// <param name="message">Details.</param>
        public ReadOnlyPdfModificationException(string message) : base(message)
        {            
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyPdfModificationException"/> class.
        /// </summary>
        /// <param name="value">The document type value that attempted to modfiy a read-only document.</param>
        public ReadOnlyPdfModificationException(DocumentTypeValue value) : this($"Document type value ' {value?.Site?.Name} ' attempted to modify a read only document.")
        {
        }


        #endregion

    }

}
