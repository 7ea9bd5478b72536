// Stands in for Microsoft.Office.Interop.PowerPoint.dll: the enumerations the product uses, with the values of the PowerPoint type library.
namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpAlertLevel
    {
        ppAlertsNone = 1,
        ppAlertsAll = 2,
    }

    public enum PpEntryEffect
    {
        ppEffectMixed = -2,
        ppEffectNone = 0,
    }

    public enum PpProtectedViewCloseReason
    {
        ppProtectedViewCloseNormal = 0,
        ppProtectedViewCloseEdit = 1,
        ppProtectedViewCloseForced = 2,
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1,
        ppSaveAsDefault = 11,
        ppSaveAsOpenXMLPresentation = 24,
        ppSaveAsPDF = 32,
    }

    public enum PpSlideLayout
    {
        ppLayoutTitle = 1,
        ppLayoutText = 2,
        ppLayoutBlank = 12,
        ppLayoutCustom = 32,
    }

    public enum PpSlideShowRangeType
    {
        ppShowAll = 1,
        ppShowSlideRange = 2,
        ppShowNamedSlideShow = 3,
    }

    public enum PpTransitionSpeed
    {
        ppTransitionSpeedMixed = -2,
        ppTransitionSpeedSlow = 1,
        ppTransitionSpeedMedium = 2,
        ppTransitionSpeedFast = 3,
    }

}
