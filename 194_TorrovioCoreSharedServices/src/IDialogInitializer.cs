namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// A dialog's view model that takes the arguments the dialog is opened with, before it shows.
    /// </summary>
    public interface IDialogInitializer
    {
        void InitializeDialog(object arguments = null);
    }
}
