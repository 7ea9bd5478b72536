namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Designer service
    /// </summary>
    public interface IDesignerEvents
    {
        /// <summary>
        /// Notifies active designer has changed
        /// </summary>
        /// <param name="oldFileName"></param>
        /// <param name="newFileName"></param>
        void NotifyActiveDesignerChanged(string oldFileName, string newFileName);

        /// <summary>
        /// Notifies designer is about to be opned
        /// </summary>
        void NotifyDesignerOpening(string fileName, bool isReadOnly, bool activate);

        /// <summary>
        /// Notifies designer opened
        /// </summary>
        void NotifyDesignerOpened(string fileName, bool isReadOnly, bool activate);

        /// <summary>
        /// Notifies if a designer can be closed
        /// </summary>
        bool NotifyDesignerCanClose(string fileName);

        /// <summary>
        /// Notifies designer is about to be closed
        /// </summary>
        void NotifyDesignerClosing(string fileName);

        /// <summary>
        /// Notifies designer is closed
        /// </summary>
        void NotifyDesignerClosed(string fileName);

        /// <summary>
        /// Notifies designer content changed
        /// </summary>
        void NotifyDesignerChanged(string fileName);

        /// <summary>
        /// Notifies designer content saved
        /// </summary>
        void NotifyDesignerSaved(string fileName);
    }
}
