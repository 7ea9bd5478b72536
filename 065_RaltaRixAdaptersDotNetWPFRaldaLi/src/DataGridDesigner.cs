using System;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.DataGrid"/> targets.
    /// </summary>
    public class DataGridDesigner : FrameworkElementDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.DotNet.WPF.Controls.WPFGrid);
        }
    }
}
