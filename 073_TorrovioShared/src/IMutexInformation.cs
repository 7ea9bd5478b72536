/*
 * Contract that exposes the name of a mutex returned by IWaitService.CreateMutex.
 */
namespace Torrovio.Shared
{
    public interface IMutexInformation
    {
        string MutexName { get; }
    }
}
