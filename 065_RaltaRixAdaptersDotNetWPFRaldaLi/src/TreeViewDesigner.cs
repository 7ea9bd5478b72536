using System;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// Designer for WPF <see cref="RaltaRix.Adapters.DotNet.WPF.TreeView"/> targets.
    /// </summary>
    public class TreeViewDesigner : FrameworkElementDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RaltaRix.Adapters.DotNet.WPF.Controls.WPFTreeView);
        }
    }
}
