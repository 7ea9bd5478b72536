namespace Torrovio.Studio.UI.Utils
{
    /// <summary>
    /// Constansts for Shell Drag and Drop formats.
    /// </summary>
    public class ShellDragDropFormats
    {
        #region variables

        /// <summary>
        /// Project Explorer.
        /// </summary>
        public const string PROJECT_EXPLORER = "PROJECT_EXPLORER";
        #endregion
    }
}
