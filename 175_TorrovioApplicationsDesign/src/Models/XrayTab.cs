using Torrovio.Applications.Design.Models;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Xray adapter designer tab model
/// </summary>
public class XrayTab : BaseDesignerTab
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public XrayTab()
    {
        // Set properties
        Header = TabConsts.XRAY_ADAPTER_DESIGNER_TAB;
    }

    #endregion
}
