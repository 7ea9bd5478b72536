using System;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.TextBlock"/> targets.
    /// </summary>
    public class LabelDesigner : FrameworkElementDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.Controls.Label);
        }
    }
}
