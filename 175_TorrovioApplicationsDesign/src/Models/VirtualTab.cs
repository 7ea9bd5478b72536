using Torrovio.Applications.Design.Models;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Virtual controls designer tab model
/// </summary>
public class VirtualTab : BaseDesignerTab
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public VirtualTab()
    {
        // Set properties
        Header = TabConsts.VIRTUAL_CONTROLS_TAB;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Overridden to delayed initialization for virtual tab model
    /// </summary>
    public override bool DelayedInitialization => true;

    #endregion
}
