/*
 * Supplies a designer file picker whose open dialog lists only Reflection 2007 session files with
 * the .rd3x extension.
 */
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.Common
{
    /// <summary>
    /// Defines a filename editor specific to Reflection 2007 session files
    /// </summary>
    public class Reflection2007FileNameEditor : FileNameEditor
    {

        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "Reflection 2007 Session Files (*.rd3x)|*.rd3x";
        }
    }
}
