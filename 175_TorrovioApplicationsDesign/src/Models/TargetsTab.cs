using Torrovio.Applications.Design.Models;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Target designer tab model
/// </summary>
public class TargetsTab : BaseDesignerTab
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public TargetsTab()
    {
        // Set properties
        Header = TabConsts.TARGETS_TAB;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Whether or not the Properties tab should be shown for this designer tab.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show properties]; otherwise, <c>false</c>.
    /// </value>
    public override bool ShowProperties => true;

    #endregion
}
