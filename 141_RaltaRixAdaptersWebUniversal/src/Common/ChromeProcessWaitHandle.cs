using System.Threading;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Backing handle to monitor Chrome process exit
    /// </summary>
    internal class ChromeProcessWaitHandle : WaitHandle
    {
    }
}
