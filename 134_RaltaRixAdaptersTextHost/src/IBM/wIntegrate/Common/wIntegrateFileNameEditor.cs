/*
 * Designer file picker for the session name property that limits the open dialog to wIntegrate
 * session files with the .wic extension.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.Common {
  public class wIntegrateFileNameEditor : FileNameEditor {
    public wIntegrateFileNameEditor() {
    }

    protected override void InitializeDialog(OpenFileDialog openFileDialog) {
      openFileDialog.Filter = "wIntegrate Session Files (*.wic)|*.wic";
    }
  }
}
