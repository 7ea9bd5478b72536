/*
 * Designer file picker for RUMBA session names, limiting the open dialog to files ending in .wdm,
 * .wda or .wdu.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Adapters.Text.Host.NetManage.RUMBA.Common {
  public class RUMBAFileNameEditor : FileNameEditor {
    public RUMBAFileNameEditor() { }

    protected override void InitializeDialog(OpenFileDialog openFileDialog) {
      openFileDialog.Filter = "RUMBA Session Files (*.wdm; *.wda; *.wdu)|*.wdm;*.wda;*.wdu";
    }
  }
}
