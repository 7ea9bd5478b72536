/*
 * Reuses the inherited window designer behaviour and changes only the control type it reports.
 */
namespace RaltaRix.Adapters.TvData.Design
{
    using System;
    using RaltaRix.Adapters.Windows.Design;
    using RaltaRix.Adapters.Controls;

    public class WPFListBoxDesigner : WindowDesigner
    {
        /// <summary>
        /// Returns the ListBox type itself, not an instance.
        /// </summary>
        public override Type GetControlType() { return typeof(ListBox); }
    }
}
