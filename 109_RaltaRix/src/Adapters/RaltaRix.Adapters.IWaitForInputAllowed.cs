/*
 * Waits, within a timeout, for input to be allowed and returns a bool.
 */
namespace RaltaRix.Adapters;

public interface IWaitForInputAllowed
{
    bool WaitForInputAllowed(int timeout);
}
