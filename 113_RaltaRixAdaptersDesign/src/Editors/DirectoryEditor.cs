namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms;

    /// <summary>
    /// An editor to select a directory name property.
    /// </summary>
    public class DirectoryEditor : UITypeEditor
    {
        #region UITypeEditor Members
        /// <summary>
        /// Edits the given value.
        /// </summary>
        /// <param name="context">An optional additional context for this edit.</param>
        /// <param name="provider">An provider to expose additional services.</param>
        /// <param name="value">The initial value for the edit.</param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A non-string value is passed on as null.
            string existingValue = value as string;

            // The dialog is disposed on both the cancel path and the accept path.
            using (FolderBrowserDialog f = new FolderBrowserDialog())
            {
                f.SelectedPath = existingValue;
                if (f.ShowDialog() != DialogResult.OK)
                {
                    // Cancel returns the original object, not the cast string, so non-string
                    // values survive unchanged.
                    return value;
                }

                // The path must be read before the dialog is disposed.
                existingValue = f.SelectedPath;
            }

            return existingValue;
        }

        /// <summary>
        /// Returns the edit style.
        /// </summary>
        /// <param name="context">An optional additional context for this edit style.</param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        #endregion
    }
}
