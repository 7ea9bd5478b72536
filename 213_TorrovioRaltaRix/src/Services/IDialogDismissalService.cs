/*
 * Declares a service that is set up through Initialize and PollingTickDelay, started against one
 * process with dismissal specifications, and halted with Stop.
 */
using Torrovio.RaltaRix.Citrix;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.RaltaRix.Services
{
    public interface IDialogDismissalService
    {
        int PollingTickDelay { get; set; }
        void Initialize();
        /// <summary>
        /// The two Start overloads differ only in the timeout argument.
        /// </summary>
        void Start(IEnumerable<DismissalSpecification> specs, Process process, int timeout, bool showMessages);
        void Start(IEnumerable<DismissalSpecification> specs, Process process, bool showMessages);
        void Stop();
    }
}
