using System;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.RichTextBox"/> targets.
    /// </summary>
    public class RichTextBoxDesigner : FrameworkElementDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.Controls.RichTextBox);
        }
    }
}
