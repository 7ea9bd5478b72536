namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Shows the message definitions dialog; gives the edited value when the user accepts.
    /// </summary>
    public interface IMessageManifestDialogService
    {
        bool ShowMessageManifestDialog(out object value);
    }
}
