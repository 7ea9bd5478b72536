/*
 * Exception reporting that a document type value was not created, either with a caller's message
 * or with one naming the value's site.
 */
using Torrovio.Exceptions;
using System;
using System.Linq;

namespace RaltaRix.Pdf.PdfConnector
{
    public class DocumentTypeValueNotCreatedException : BaseApplicationException
    {
        public DocumentTypeValueNotCreatedException(string message, Exception inner) : base(message, inner)
        {

        }
        /// <summary>
        /// Chains with a null inner exception.
        /// </summary>
        public DocumentTypeValueNotCreatedException(string message) : this(message, null)
        {
            
        }
        /// <summary>
        /// A null value or Site gives an empty name, because string.Concat treats null as empty.
        /// </summary>
        public DocumentTypeValueNotCreatedException(DocumentTypeValue value) : this(string.Concat("Document type value ' ", value?.Site?.Name, " ' is not created."))
        {

        }
    }
}
