namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Opens the dialog that lists the templates.
    /// </summary>
    public interface ITemplateEditorDialogService
    {
        void OpenSelectTemplateDialog(SelectTemplateDialogMode mode);
    }

    /// <summary>
    /// What the template dialog is opened for.
    /// </summary>
    public enum SelectTemplateDialogMode
    {
        Open
    }
}
