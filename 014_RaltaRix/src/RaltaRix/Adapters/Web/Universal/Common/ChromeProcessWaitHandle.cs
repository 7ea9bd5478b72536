/*
 * Lets a raw process handle be waited on through the standard WaitHandle APIs.
 */
using System.Threading;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    class ChromeProcessWaitHandle : WaitHandle
    {
    }
}
