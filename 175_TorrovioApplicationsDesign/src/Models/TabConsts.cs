namespace Torrovio.Applications.Design.Models;

/// <summary>
/// Header values for the designer tab models. For example, TargetsTab sets its Header to
/// TARGETS_TAB. These are static readonly fields rather than const, so they cannot be used as
/// switch case labels or attribute arguments.
/// </summary>
public static class TabConsts
{
    #region Constants

    /// <summary>
    /// APPLICATION tab constant
    /// </summary>
    public static readonly string APPLICATION_TAB  = "APPLICATION";

    /// <summary>
    /// INTERFACE tab constant
    /// </summary>
    public static readonly string INTERFACE_TAB = "INTERFACE";

    /// <summary>
    /// SCREENSHOT tab constant
    /// </summary>
    public static readonly string SCREENSHOT_TAB = "SCREENSHOT";

    /// <summary>
    /// TARGETS tab constant
    /// </summary>
    public static readonly string TARGETS_TAB = "TARGETS";

    /// <summary>
    /// VIRTUAL CONTROLS tab constant
    /// </summary>
    public static readonly string VIRTUAL_CONTROLS_TAB = "VIRTUAL CONTROLS";

    /// <summary>
    /// WEB CONTROLS tab constant
    /// </summary>
    public static readonly string WEB_CONTROLS_TAB = "WEB CONTROLS";

    /// <summary>
    /// LEGACY WEB CONTROLS tab constant
    /// </summary>
    public static readonly string LEGACY_WEB_CONTROLS_TAB = "LEGACY WEB CONTROLS";


    /// <summary>
    /// WINDOWS tab constant
    /// </summary>
    public static readonly string WINDOWS_TAB = "WINDOWS";

    /// <summary>
    /// XRAY tab constant
    /// </summary>
    public static readonly string XRAY_ADAPTER_DESIGNER_TAB = "XRAY";

    /// <summary>
    /// INSIGHTS tab constant
    /// </summary>
    public static readonly string INSIGHTS_TAB = "INSIGHTS";
    #endregion
}
