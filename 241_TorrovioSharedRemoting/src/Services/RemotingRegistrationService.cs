/*
 * Registers the core remoting services in a DI container.
 */
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Server;
using System;

namespace Torrovio.Shared.Remoting.Services
{
	public class RemotingRegistrationService : IRemotingRegistrationService
	{
		public void RegisterServices(IDIContainer container)
		{
			if (container is null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			// The factories and configuration are singletons, so one configuration instance is
			// shared.
			container.AddSingleton<IRemotingServerFactory, RemotingServerFactory>();
			container.AddSingleton<IRemotingClientFactory, RemotingClientFactory>();
			container.AddSingleton<IRemotingConfigurationService, RemotingConfigurationService>();
			// The compression and channel registration services are transient, giving a new
			// instance on each resolution.
			container.AddTransient<IRemotingCompressionService, RemotingCompressionService>();
			container.AddTransient<IChannelRegistrationService, ChannelRegistrationService>();
		}
	}
}
