/*
 * Exposes a process identifier as an int.
 */
namespace RaltaRix.Adapters
{
    public interface IProcessIdProvider
    {
        int Pid { get; }
    }
}
