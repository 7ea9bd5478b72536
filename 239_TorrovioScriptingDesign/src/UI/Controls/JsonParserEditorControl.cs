/*
 * Provides an editor control that inherits all behavior from the base editor control and only
 * fixes its syntax mode to JSON, so its content is treated as JSON.
 */
using Json.Pointer;
using Torrovio.Scripting.Design.Validators;
using Torrovio.Design;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Design.UI.Controls;
using System.Text.Json;
using RaltaRix.Diagnostics;

namespace Torrovio.Scripting.Design.UI.Controls
{
    public class JsonParserEditorControl : BaseEditorControl
    {
        #region Overrides

        /// <inheritdoc />
        public override SyntaxMode Syntax
        {
            get { return SyntaxMode.Json; }
        }

        #endregion
    }
}
