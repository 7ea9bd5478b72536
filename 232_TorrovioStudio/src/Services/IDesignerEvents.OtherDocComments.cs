namespace Torrovio.Studio.Services
{
    /// <summary>Represents the event interface for designer events.</summary>
    public interface IDesignerEvents
    {
        /// <summary>Notifies the active designer changed.</summary>
        /// <param name="oldFileName">Filename of the old file.</param>
        /// <param name="newFileName">Filename of the new file.</param>
        void NotifyActiveDesignerChanged(string oldFileName, string newFileName);

        /// <summary>Notifies the designer opening.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="isReadOnly">If designer is in read-only mode,</param>
        /// <param name="activate">true to activate.</param>
        void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate);

        /// <summary>Notifies the designer opened.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="isReadOnly">If designer should open in read-only mode,</param>
        /// <param name="activate">true to activate.</param>
        void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate);

        /// <summary>Notifies this object designer can close.</summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool NotifyDesignerCanClose(string fileName);

        /// <summary>Notifies the designer closing.</summary>
        /// <param name="fileName">Filename of the file.</param>
        void NotifyDesignerClosing(string fileName);

        /// <summary>Notifies the designer closed.</summary>
        /// <param name="fileName">Filename of the file.</param>
        void NotifyDesignerClosed(string fileName);

        /// <summary>Notifies the designer changed.</summary>
        /// <param name="fileName">Filename of the file.</param>
        void NotifyDesignerChanged(string fileName);

        /// <summary>Notifies the designer saved.</summary>
        /// <param name="fileName">Filename of the file.</param>
        void NotifyDesignerSaved(string fileName);
    }
}
