/*
 * Makes the start-my-day control service injectable by forwarding both dialog calls to the
 * injected IStartMyDayControlService. Both clickedOK and the returned application list come
 * straight from that service.
 */
using System.Collections.Generic;
using RaltaRixStartMyDay = RaltaRix.ApplicationFramework.StartMyDay;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// Make the RaltaRix.ApplicationFramework.StartMyDay.IStartMyDayControlService injectable.
    /// </summary>
    [Service( typeof( ILegacyStartMyDayService ), ServiceType.Bean )]
    public class LegacyStartMyDayService : ILegacyStartMyDayService
    {
        readonly RaltaRixStartMyDay.IStartMyDayControlService mStartMyDayService;

        public LegacyStartMyDayService( RaltaRixStartMyDay.IStartMyDayControlService startMyDayService)
        {
            mStartMyDayService = startMyDayService;
        }

        public void ShowDialog(out bool clickedOK)
        {
            mStartMyDayService.ShowDialog( out clickedOK );
        }

        /// <summary>
        /// The inner service's sequence is returned here without being copied or enumerated.
        /// </summary>
        public IEnumerable<RaltaRixStartMyDay.StartMyDayApplication> ShowStartDialog(out bool clickedOK)
        {
            return mStartMyDayService.ShowStartDialog( out clickedOK );
        }
    }
}
