/*
 * Designer extending WindowDesigner that reports ProfUISControlBarControl as the control type it
 * designs.
 */
using RaltaRix.Adapters.ProfUIS.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.ProfUIS.Design;

public class ProfUISControlBarDesigner : WindowDesigner
{
    #region Methods

    // Public Methods
    public override System.Type GetControlType()
    {
        // Returns the type itself, not an instance.
        return typeof(ProfUISControlBarControl);
    }
    #endregion Methods 
}
