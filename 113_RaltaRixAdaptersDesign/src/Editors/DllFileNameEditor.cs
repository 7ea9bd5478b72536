namespace RaltaRix.Adapters.Design.Editors
{
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    /// <summary>
    /// Implements an editor for .DLL files.
    /// </summary>
    public class DllFileNameEditor : FileNameEditor
    {
        #region Constructor(s)

        /// <summary>
        /// An editor for .DLL files.
        /// </summary>
        public DllFileNameEditor()
        { }

        #endregion

        #region Overridden functions

        /// <summary>
        /// Initializes the dialog.
        /// </summary>
        /// <param name="openFileDialog"></param>
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            // This replaces the base editor's filter. With a single description|pattern pair, only
            // .dll files are listed.
            openFileDialog.Filter = @"Dll Files (*.dll)|*.dll";
        }

        #endregion
    }
}
