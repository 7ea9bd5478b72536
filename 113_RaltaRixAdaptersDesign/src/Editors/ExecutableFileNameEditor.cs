namespace RaltaRix.Adapters.Design.Editors
{
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    /// <summary>
    /// Implements an editor for executable files.
    /// </summary>
    public class ExecutableFileNameEditor : FileNameEditor
    { 
        #region Constructor(s)

        /// <summary>
        /// An editor for executable files.
        /// </summary>
        public ExecutableFileNameEditor()
        { }

        #endregion

        #region Overridden functions

        /// <summary>
        /// Initializes the dialog.
        /// </summary>
        /// <param name="openFileDialog"></param>
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            // There are three description|pattern pairs. Executables show first by default; batch
            // patterns are separated by semicolons, and the last pair lists everything.
            openFileDialog.Filter = @"Executable Files (*.exe)|*.exe|Batch Files (*.bat;*.cmd)|*.bat;*.cmd|All Files (*.*)|*.*";
        }

        #endregion
    }
}
