namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Designer Tabs service
    /// </summary>
    public interface IDesignerTabsService
    {
        /// <summary>
        /// Determines if designer is active
        /// </summary>
        bool IsDesignerActive { get; }

        /// <summary>
        /// Determines if designer is dirty
        /// </summary>
        /// <param name="path">File path</param>
        bool IsDesignerDirty(string path);

        /// <summary>
        /// Gets designer caption
        /// </summary>
        /// <param name="path">File path</param>
        string GetDesignerCaption(string path);

        /// <summary>
        /// Updates designer caption
        /// </summary>
        /// <param name="path">Old path</param>
        /// <param name="caption">New caption</param>
        void UpdateDesignerCaption(string path, string caption);
    }
}
