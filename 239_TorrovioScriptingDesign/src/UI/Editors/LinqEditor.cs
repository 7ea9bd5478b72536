/*
 * Type editor that only declares a drop-down edit style; it adds no editing behavior of its own
 * and is marked read-only.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Torrovio.Scripting.Design.UI.Editors
{
    [ReadOnly(true)]
    public class LinqEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
    }
}
