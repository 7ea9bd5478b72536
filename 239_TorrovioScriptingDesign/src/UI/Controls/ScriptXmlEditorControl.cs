/*
 * Editor control that shows script content in XML syntax mode.
 */
using Torrovio.Design.UI.Controls;

namespace Torrovio.Scripting.Design.UI.Controls
{
    public class ScriptXmlEditorControl : BaseEditorControl
    {
        public override SyntaxMode Syntax => SyntaxMode.Xml;
    }
}
