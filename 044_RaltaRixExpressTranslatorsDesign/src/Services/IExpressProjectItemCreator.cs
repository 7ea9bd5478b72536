using RaltaRix.ComponentModel;

namespace RaltaRix.ExpressTranslators.Design.Services
{
    /// <summary>
    /// Provides services for creating Express translator project items.
    /// </summary>
    public interface IExpressProjectItemCreator
    {
        /// <summary>
        /// Creates the project item.
        /// </summary>
        string CreateProjectItem(string itemName, string projectSubDirectory, string sourceCode, string metadataJson, string designMetadataJson, bool openDesigner);
    }
}
