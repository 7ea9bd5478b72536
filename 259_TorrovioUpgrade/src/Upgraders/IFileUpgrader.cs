namespace Torrovio.Upgrade.Upgraders
{
    /// <summary>
    /// This interface represents single file upgrader.
    /// </summary>
    public interface IFileUpgrader : IUpgrader
    {
        #region Public properties

        /// <summary>
        /// This property returns upgraded file path.
        /// </summary>
        string FilePath { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// This methods initializes upgrader.
        /// </summary>
        /// <param name="path">
        /// The Project Path.
        /// </param>
        /// <param name="filePath">
        /// The File path.
        /// </param>
        void Initialize(string path, string filePath);

        #endregion
    }
}
