using System;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.TextBox"/> targets.
    /// </summary>
    public class TextBoxDesigner : FrameworkElementDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.Controls.TextBox);
        }
    }
}
