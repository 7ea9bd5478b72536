/*
 * Registers the Buddy robot manager AI service and the Buddy AI engine as transient in the given
 * dependency-injection container, so every resolution gets a new instance.
 */
using Torrovio.RaltaRix;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Shared;
using System;

namespace Torrovio.AI.Services
{
	[Service(typeof(IAIRegistrationService), ServiceType.Singleton, SupportedContainers.All)]
	public class AIRegistrationService : IAIRegistrationService
	{
		public void RegisterServices(IDIContainer container)
		{
			// A null container throws before anything is registered.
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}
			container.AddTransient<IBuddyRobotManagerAIService, BuddyRobotManagerAIService>();
			container.AddTransient<IBuddyAIEngine, BuddyAIEngine>();
		}
	}
}
