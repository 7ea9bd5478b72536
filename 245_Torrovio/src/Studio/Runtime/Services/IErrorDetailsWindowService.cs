using Torrovio.Studio.Runtime.Models;
using System.Windows;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Service interface for displaying exception/error details windows.
    /// </summary>
    public interface IErrorDetailsWindowService
    {
        /// <summary>
        /// Shows the error details window for the specified exception.
        /// </summary>
        /// <param name="exceptionDetailsModel">The exception details to display.</param>
        /// <param name="ownerWindow">Optional owner window.</param>
        void ShowErrorDetailsWindow(ExceptionDetailsModel exceptionDetailsModel, Window ownerWindow = null);
    }
}
