namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// A dialog's view model that hands back a result of type T once the dialog closes.
    /// </summary>
    public interface IDialogResultProvider<T>
    {
        T Result { get; }
    }
}
