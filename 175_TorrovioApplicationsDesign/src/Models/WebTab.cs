using Torrovio.Applications.Design.Models;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Web controls designer tab model
/// </summary>
public class WebTab : BaseDesignerTab
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public WebTab()
    {
        // Set properties
        Header = TabConsts.WEB_CONTROLS_TAB;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Overridden to delayed initialization for web tab model
    /// </summary>
    public override bool DelayedInitialization => true;

    #endregion
}
