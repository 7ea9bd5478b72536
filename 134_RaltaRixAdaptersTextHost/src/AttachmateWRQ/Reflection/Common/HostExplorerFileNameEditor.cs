using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection.Common
{
    /// <summary>
    /// Picks the HostExplorer session profile the HostExplorer adapters start.
    /// </summary>
    public class HostExplorerFileNameEditor : FileNameEditor
    {
        // this method overrides the FileNameEditor settings
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "HostExplorer Profiles (*.hep)|*.hep|All files (*.*)|*.*";
        }
    }
}
