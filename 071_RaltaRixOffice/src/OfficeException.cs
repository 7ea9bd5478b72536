using System;

namespace RaltaRix.Office
{
    /// <summary>
    /// Raised by the Office components when Office is absent or an operation on it fails.
    /// </summary>
    public class OfficeException : ApplicationException
    {
        public OfficeException(string message) : base(message)
        {
        }

        public OfficeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
