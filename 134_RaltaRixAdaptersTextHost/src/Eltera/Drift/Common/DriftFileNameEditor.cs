/*
 * Design-time file picker whose open dialog lists only Drift session files with the .cfg
 * extension.
 */
namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
    using System.Windows.Forms.Design;

    public class DriftFileNameEditor : System.Windows.Forms.Design.FileNameEditor
    {
        protected override void InitializeDialog(System.Windows.Forms.OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "Drift Session Files (*.cfg)|*.cfg";
        }
    }
}
