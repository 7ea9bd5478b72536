/*
 * Declares the service that opens and hides diagnostics utilities, and the callback interface its
 * subscribers implement; open and hide are broadcast to every IUtilityEvents subscriber in
 * Subscription.
 */
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Robot.Diagnostics.ViewModels;

namespace Torrovio.Robot.Diagnostics.Services
{
    public interface IUtilityEvents
    {
        void NotifyUtilityOpen(IUtilityInfo utility);
        void NotifyUtilityHide(IUtilityInfo utilityInfo);
    }

    public interface IUtilityService
    {
        ISubscriberService<IUtilityEvents> Subscription { get; }
        IDiagnosticsService GetDiagnosticsService(IUtilityInfo utilityInfo);
        void OpenUtility(IUtilityInfo utilityInfo);
        void HideUtility(IUtilityInfo utilityInfo);
    }
}
