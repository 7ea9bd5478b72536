using Torrovio.Applications.Design.Models;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Windows designer tab model
/// </summary>
public class WindowsTab : BaseDesignerTab
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public WindowsTab()
    {
        // Set properties
        Header = TabConsts.WINDOWS_TAB;
    }

    #endregion
}
