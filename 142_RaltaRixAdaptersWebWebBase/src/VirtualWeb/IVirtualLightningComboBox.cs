using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Virtual.Web.SalesForceLightning.Interfaces
{
    /// <summary>
    /// A combo box of Salesforce Lightning: its options by index and the selected one.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualLightningComboBox : IVirtualHtmlElement
    {
        int GetLength(ref ObjectUri o);
        string GetLightningOption(ref ObjectUri o, int index);
        int GetSelectedIndex(ref ObjectUri o);
        void SetSelectedIndex(ref ObjectUri o, int index);
    }
}
