using System.Windows.Forms;
using System.ComponentModel;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A service for managing information to be displayed in the 
    ///   <see cref="RaltaRix.Adapters.Design.InterrogationForm">Interrogation Form</see>.
    /// </summary>
    public interface IInterrogationUIService {
        /// <summary>
        ///   Indicates whether a term-interrogation process is currently executing.
        /// </summary>
        bool Interrogating { get; }

        /// <summary>
        ///   Refreshes the Form's target and displays.
        /// </summary>
        /// <remarks>
        ///  This causes the <see cref="ITarget"/> being displayed to be re-queried for updates.
        /// </remarks>
        void RefreshFormTarget();

        /// <summary>
        ///   Refreshes the form to display available controls.
        /// </summary>
        /// <remarks>
        ///  Normally, this method is invoked when the form needs to display new information
        ///  about available controls and their markup structure (<see cref="IMatchState"/>.
        /// </remarks>
        void RefreshForm();

        /// <summary>
        ///   Selects the specified component.
        /// </summary>
        /// <param name="component">The <see cref="IComponent"/> to select.</param>
        /// <remarks>
        ///  Normally, this method is invoked when the form needs to display information
        ///  about a different control and its update <see cref="IMatchState"/>.
        /// </remarks>
        void SelectComponent(IComponent component);

        /// <summary>
        ///   Shows the specified <see cref="ContextMenuStrip"/> as a context menu.
        /// </summary>
        /// <param name="menu">The <see cref="ContextMenuStrip"/> to show.</param>
        /// <remarks>
        ///  This method functions on the UI thread and will be executed asynchronously.
        /// </remarks>
        void ShowContextMenu(ContextMenuStrip menu);

        /// <summary>
        ///   Shows the given <see cref="Form"/> as a dialog.
        /// </summary>
        /// <param name="form">The <see cref="Form"/> to show.</param>
        /// <returns>The <see cref="DialogResult"/> from form.ShowDialog().</returns>
        /// <remarks>
        ///  This functions as if Form.ShowDialog() had been called
        ///  on a WindowsForms.Form.  This method functions on the UI
        ///  thread and will be executed synchronously.
        /// </remarks>
        DialogResult ShowDialog(System.Windows.Forms.Form form);

        /// <summary>
        ///   Shows an error dialog.
        /// </summary>
        /// <param name="message"> The message to display in the dialog. </param>
        /// <remarks>
        ///  This method functions on the UI thread and will be executed asynchronously.
        /// </remarks>
        void ShowError(string message);

        /// <summary>
        ///   Shows a message dialog.
        /// </summary>
        /// <param name="message"> The message to display. </param>
        /// <remarks>
        ///  This method functions on the UI thread and will be executed asynchronously.
        /// </remarks>
        void ShowMessage(string message);

        /// <summary>
        ///   Shows a message dialog.
        /// </summary>
        /// <param name="message"> The message to display. </param>
        /// <param name="caption"> The message caption to display. </param>
        /// <remarks>
        ///  This method functions on the UI thread and will be executed asynchronously.
        /// </remarks>
        void ShowMessage(string message, string caption);

        /// <summary>
        ///   Shows a message dialog.
        /// </summary>
        /// <param name="message"> The message to display. </param>
        /// <param name="caption"> The message caption to display. </param>
        /// <returns>The DialogResult of calling ShowDialog on a WindowsForms.Form.</returns>
        /// <remarks>
        ///  This method functions on the UI thread and will be executed asynchronously.
        /// </remarks>
        DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons);

        /// <summary>
        ///   Hides the <see cref="InterrogationForm">Interrogation Form</see>.
        /// </summary>
        /// <remarks>
        ///   Has no effect when the form is not displayed.
        /// </remarks>
        void HideInterrogator();

        /// <summary>
        ///   Shows the <see cref="InterrogationForm">Interrogation Form</see>.
        /// </summary>
        /// <remarks>
        ///   Has no effect when the form is already displayed.
        /// </remarks>
        void ShowInterrogator();
    }
}
