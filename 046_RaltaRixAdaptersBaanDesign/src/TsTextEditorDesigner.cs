/*
 * Binds a window designer to the TextBox control by returning typeof(TextBox) from GetControlType.
 */
namespace RaltaRix.Adapters.Baan.Design
{
    using System;
    using RaltaRix.Adapters.Controls;
    using RaltaRix.Adapters.Windows.Design;

    public class TsTextEditorDesigner : WindowDesigner
    {
        public override Type GetControlType() => typeof(TextBox);
    }
}
