/*
 * Binds this VirtualControlDesigner subclass to the TextBox control by returning typeof(TextBox)
 * from its GetControlType override.
 */
using RaltaRix.Adapters.OracleForms6.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.OracleForms6.Design
{
    public class OracleForms6TextBoxDesigner : VirtualControlDesigner
    {
        public override System.Type GetControlType() => typeof(TextBox);
    }
}
