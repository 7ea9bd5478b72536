/*
 * Declares the TtdComboBox target, which inherits all ComboBox behaviour unchanged.
 */
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.TrustDesk
{
    public class TtdComboBoxTarget : ComboBox
    {
    }
}
