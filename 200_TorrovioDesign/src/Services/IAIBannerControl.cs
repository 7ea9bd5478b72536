namespace Torrovio.Design.Services;

/// <summary>
/// The service key of the banner shown over an AI-generated item until it is dismissed
/// (IControlService.GetControl, with the item's id; dismissal sends AIBannerDismissedMessage).
/// </summary>
public interface IAIBannerControl
{
}
