/*
 * Exposes one read-only flag, DisableWinforms.
 */
using VeracodeAttributes;

namespace RaltaRix.Runtime
{
    #region IRuntimeBehavior

    public interface IRuntimeBehavior
    {
        bool DisableWinforms { get; }
    }

    #endregion
}
