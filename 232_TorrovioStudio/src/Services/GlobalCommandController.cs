/*
 * Registered as a singleton, it gives every caller one shared flag; repeated pauses do not stack,
 * so a single resume clears them all.
 */
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Singleton)]
  public class GlobalCommandController : IGlobalCommandController
  {
    #region Methods
    /// <inheritdoc/>
    public bool GlobalCommandsPaused { get; private set; }

    /// <inheritdoc/>
    public void PauseGlobalCommands()
    {
      GlobalCommandsPaused = true;
    }

    /// <inheritdoc/>
    public void ResumeGlobalCommands()
    {
      GlobalCommandsPaused = false;
    }
    #endregion
  }
}
