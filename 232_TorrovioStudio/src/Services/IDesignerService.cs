using System.Collections.Generic;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Designer service
    /// </summary>
    public interface IDesignerService
    {
        /// <summary>
        /// Gets subscription
        /// </summary>
        ISubscriberService<IDesignerEvents> Subscription { get; }

        /// <summary>
        /// Gets active designer file name
        /// </summary>
        string GetActiveFileName();

        /// <summary>
        /// Gets open designer file names
        /// </summary>
        IEnumerable<string> GetFiles();

        /// <summary>
        /// Notifies designer has been activated
        /// </summary>
        void NotifyActivated(string fileName);

        /// <summary>
        /// Opens a designer
        /// </summary>
        bool Open(string fileName, bool activate = true);

        /// <summary>
        /// Notifies open designer
        /// </summary>
        void NotifyOpened(string fileName, object viewModel);

        /// <summary>
        /// Closes a designer.
        /// </summary>
        bool Close(string fileName, bool prompt);

        /// <summary>
        /// Determines if a designer content can be opened
        /// </summary>
        bool CanOpen(string fileName);

        /// <summary>
        /// Determines if a designer content can be closed
        /// </summary>
        bool CanClose(string fileName, bool prompt, out bool saved);

        /// <summary>
        /// Closes all designers
        /// </summary>
        bool CloseAll(bool prompt);

        /// <summary>
        /// Saves a designer
        /// </summary>
        bool Save(string fileName);

        /// <summary>
        /// Saves all designers
        /// </summary>
        /// <returns></returns>
        bool SaveAll();
    }
}
