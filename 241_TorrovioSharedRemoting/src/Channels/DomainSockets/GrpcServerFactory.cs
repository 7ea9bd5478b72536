/*
 * Resolves an IGrpcServer from the container and initializes it with a started web host and its
 * socket path.
 */
using System;

using Microsoft.AspNetCore.Builder;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public class GrpcServerFactory : IGrpcServerFactory
	{
		private readonly IDIProvider mDIProvider;

		public GrpcServerFactory(IDIProvider diProvider)
		{
			mDIProvider = diProvider;
		}

		public IGrpcServer Create(WebApplication server, string socketPath)
		{
			if (server == null)
			{
				throw new ArgumentNullException(nameof(server));
			}

			if (string.IsNullOrEmpty(socketPath))
			{
				throw new ArgumentNullException(nameof(socketPath));
			}

			// Each call gets a new instance because IGrpcServer is registered transient. The cast
			// below requires that instance to also implement IGrpcServerInitialize, as GrpcServer
			// does.
			var grpc = mDIProvider.GetInstance<IGrpcServer>();
			((IGrpcServerInitialize)grpc).Initialize(server, socketPath);
			return grpc;
		}
	}
}
