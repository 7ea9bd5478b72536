/*
 * Contract for creating an IThread from either kind of thread-start delegate.
 */
using System.Threading;

namespace Torrovio.Shared
{
    public interface IThreadFactory
    {
        IThread CreateThread(ParameterizedThreadStart action);
        IThread CreateThread(ThreadStart threadStart);
    }
}
