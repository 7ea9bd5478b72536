/*
 * Editor control that shows script content in plain-text syntax mode.
 */
using Torrovio.Design.UI.Controls;

namespace Torrovio.Scripting.Design.UI.Controls
{
    public class ScriptTextEditorControl : BaseEditorControl
    {
        public override SyntaxMode Syntax => SyntaxMode.Text;
    }
}
