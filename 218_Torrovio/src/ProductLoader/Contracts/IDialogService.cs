/*
 * Defines button sets and icons for message boxes, and a dialog service whose Show overloads add
 * caption, buttons and icon in turn; each call returns a bool.
 */
namespace Torrovio.ProductLoader.Contracts
{
    public enum DialogButtons
    {
        OK,
        OKCancel,
        YesNo
    }

    public enum DialogIcon
    {
        Information,
        Question,
        Exclamation,
        Error
    }

    public interface IDialogService
    {
        bool Show(string text);

        bool Show(string text, string caption);

        bool Show(string text, string caption, DialogButtons buttons);

        bool Show(string text, string caption, DialogButtons buttons, DialogIcon icon);

        bool ShowError(string text);
    }
}
