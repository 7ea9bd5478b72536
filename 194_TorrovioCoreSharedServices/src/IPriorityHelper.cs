/*
 * Maps the shared UIPriority value onto a WPF DispatcherPriority for scheduling dispatcher work.
 */
using System.Windows.Threading;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
    public interface IPriorityHelper
    {
        DispatcherPriority GetDispatcherPriority(UIPriority priority);
    }
}
