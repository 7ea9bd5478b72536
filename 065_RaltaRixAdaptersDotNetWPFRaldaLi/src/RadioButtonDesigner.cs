using System;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.RadioButton"/> targets.
    /// </summary>
    public class RadioButtonDesigner : FrameworkElementDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.Controls.RadioButton);
        }
    }
}
