namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// How the select template dialog is opened.
    /// </summary>
    public enum SelectTemplateDialogMode
    {
        Open
    }

    /// <summary>
    /// Shows the template editor's dialogs.
    /// </summary>
    public interface ITemplateEditorDialogService
    {
        void OpenSelectTemplateDialog(SelectTemplateDialogMode mode);
    }
}
