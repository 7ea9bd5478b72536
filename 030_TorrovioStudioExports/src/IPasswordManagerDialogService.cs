namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Shows the password manager dialog; true when it was shown.
    /// </summary>
    public interface IPasswordManagerDialogService
    {
        bool ShowPasswordManagerDialog();
    }
}
