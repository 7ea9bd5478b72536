/*
 * Outcome of a remote call; Unknown is zero and thus the default value.
 */
namespace Torrovio.Shared.Remoting
{
    public enum ResultStatus
    {
        Unknown,
        Success,
        Error
    }
}
