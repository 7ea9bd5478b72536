/*
 * Registers the domain socket channel's connection, cleanup and server factories, the gRPC server
 * and the server channel in the dependency container. Each helper checks the container first and
 * skips any interface that already resolves to an instance, so an implementation registered
 * earlier wins.
 */
using System;

using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	/// <summary>
	/// Registration and Configuration for domain socket channels.
	/// </summary>
	public class DomainSocketChannelRegistrationService: ICustomChannelRegistration
	{
		/// <summary>
		/// Registers Initializer and related types.
		/// </summary>
		/// <param name="container">Dependancy injection container.</param>
		public void RegisterServices(IDIContainer container)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			// Transient registrations give every resolve a new instance. GrpcServerFactory relies
			// on this to get a fresh GrpcServer per hosted socket.
			AddTransient<IDomainSocketConnectionFactory, DomainSocketConnectionFactory>(container);
			AddTransient<IDomainSocketCleanupService, DomainSocketCleanupService>(container);
			AddTransient<IDomainSocketServerFactory, DomainSocketServerFactory>(container);
			AddTransient<IGrpcServerFactory, GrpcServerFactory>(container);
			AddTransient<IGrpcServer, GrpcServer>(container);
			// The server channel is a singleton, so DomainSocketServerFactory and the
			// GrpcRemotingServer it hosts resolve the same DomainSocketServerChannel and share its
			// client table.
			AddSingleton<IServerChannel, DomainSocketServerChannel>(container);
		}

		private void AddSingleton<TInterface, TImplementation>(IDIContainer container)
		{
			// A null result from TryGetInstance is taken to mean the interface is not registered
			// yet.
			if (container.TryGetInstance(typeof(TInterface)) == null)
			{
				container.AddSingleton(typeof(TInterface), typeof(TImplementation));
			}
		}

		private void AddTransient<TInterface, TImplementation>(IDIContainer container)
		{
			if (container.TryGetInstance(typeof(TInterface)) == null)
			{
				container.AddTransient(typeof(TInterface), typeof(TImplementation));
			}
		}
	}
}
