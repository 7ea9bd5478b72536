using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
    /// <summary>Represents the designer service interface.</summary>
    public interface IDesignerService
    {
        /// <summary>Gets the event subscription service.</summary>
        /// <value>The subscription.</value>
        ISubscriberService<IDesignerEvents> Subscription { get; }

        /// <summary>
        /// Gets the filename of the active designer file if any otherwise returns null.
        /// </summary>
        /// <value>The name of the active file.</value>
        string GetActiveFileName();

        /// <summary>Gets the file names.</summary>
        /// <value>The file names.</value>
        IEnumerable<string> GetFiles();

        /// <summary>Notify this object designer is activated.</summary>
        /// <param name="fileName">Filename of the file.</param>
        void NotifyActivated(string fileName);

        /// <summary>Opens the given file.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="activate">true to activate.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool Open(string fileName, bool activate = true);

        /// <summary>Notifies this object opened in this collection.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="viewModel">The view model.</param>
        void NotifyOpened(string fileName, object viewModel);

        /// <summary>Query if this object can close.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="prompt">true to prompt.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool Close(string fileName, bool prompt);

        /// <summary>Query if this object can open the specified file.</summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool CanOpen(string fileName);

        /// <summary>Query if this object can close the specified file.</summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="prompt">Determines if a prompt should show when designers are dirty.</param>
        /// <param name="saved">true if designer has been saved, false if not.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool CanClose(string fileName, bool prompt, out bool saved);

        /// <summary>Query if this object can close all designers.</summary>
        /// <param name="prompt">Determines if a prompt should show when designers are dirty.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool CloseAll(bool prompt);

        /// <summary>Saves the given file.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool Save(string fileName);

        /// <summary>Saves all designers.</summary>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool SaveAll();
    }
}
