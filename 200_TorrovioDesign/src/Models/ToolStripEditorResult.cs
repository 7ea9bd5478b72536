/*
 * Immutable pair of a WinForms dialog result and the tool strip items from the editor; the
 * constructor does not check items for null.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Torrovio.Design.Models
{
    public class ToolStripEditorResult
    {
        public ToolStripEditorResult(DialogResult result, IEnumerable<ToolStripItem> items)
        {
            Result = result;
            Items = items;
        }

        public DialogResult Result { get; }

        public IEnumerable<ToolStripItem> Items { get; }
    }
}
