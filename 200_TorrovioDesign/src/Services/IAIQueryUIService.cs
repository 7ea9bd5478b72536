namespace Torrovio.Design.Services
{
    /// <summary>Provides an interface for interacting with UI logic and executing as needed for AI actions</summary>
    public interface IAIQueryUIService
    {
        /// <summary>The method to show the automation generation dialog</summary>
        /// <returns>The result of the dialog</returns>
        public string ShowScriptGenerationDialog();

        /// <summary>The method to show the automation edit dialog</summary>
        /// <returns>The result of the dialog</returns>
        public string ShowScriptEditDialog();
    }
}
