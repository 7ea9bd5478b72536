namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Saves a workspace file as a template.
    /// </summary>
    public interface ITemplateEditorService
    {
        bool CanSaveTemplate(string fileName);

        void SaveTemplate(string fileName);
    }
}
