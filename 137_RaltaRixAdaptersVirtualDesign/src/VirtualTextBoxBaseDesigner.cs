using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    /// <summary>
    /// Designer of text box targets that name no designer of their own; they are made text box controls.
    /// </summary>
    public class VirtualTextBoxBaseDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(TextBox);
        }
    }
}
