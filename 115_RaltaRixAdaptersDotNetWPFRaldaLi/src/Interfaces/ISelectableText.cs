using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces
{
    /// <summary>
    /// A RaldaLin WPF selectable text of the remote application, with a tool tip.
    /// </summary>
    public interface ISelectableText : IWPFTextBox
    {
        string GetToolTipText(ref ObjectUri o);
        void SetToolTipText(ref ObjectUri o, ref string value);
    }
}
