/*
 * Holds a single shared flag that pausing sets and resuming clears; pauses do not nest, so one
 * resume undoes any number of pauses.
 */
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents global command controller.
	/// </summary>
	[RegistrationAttribute( RegistrationType.Singleton )]
	public class GlobalCommandController : IGlobalCommandController
	{
		public bool GlobalCommandsPaused { get; private set; }

		public void PauseGlobalCommands()
		{
			GlobalCommandsPaused = true;
		}

		public void ResumeGlobalCommands()
		{
			GlobalCommandsPaused = false;
		}
	}
}
