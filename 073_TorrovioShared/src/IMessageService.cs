/*
 * Contract for showing errors, plain messages and confirmations that return a bool, each with an
 * optional caption. The canceled out flag separates a cancel from a negative answer. The error
 * overloads can take a category and an exception, with or without extra text.
 */
namespace Torrovio.Shared {
    /// <summary>
    /// Provides services for dealing with messaging.
    /// </summary>
    public interface IMessageService {
        string Caption { get; }
        void ShowError(string message);
        void ShowError(string category, global::System.Exception ex);
        void ShowError(string category, global::System.Exception ex, string message);
        void ShowMessage(string message);
        void ShowMessage(string message, string caption);
        bool ShowMessageConfirmation(string message);
        bool ShowMessageConfirmation(string message, out bool canceled);
        bool ShowMessageConfirmation(string message, string caption);
        bool ShowMessageConfirmation(string message, string caption, out bool canceled);
    }
}
