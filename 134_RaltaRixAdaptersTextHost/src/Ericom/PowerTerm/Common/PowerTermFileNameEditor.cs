/*
 * Limits the designer's file picker for the session name to .pts setup files. Its dialog setup
 * replaces the base editor's setup with this single filter.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common
{
    public class PowerTermFileNameEditor : FileNameEditor
    {
        public PowerTermFileNameEditor()
            : base()
        { }

        // this method overrides the FileNameEditor settings
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "PowerTerm Setup Files (*.pts)|*.pts";
        }
    }
}
