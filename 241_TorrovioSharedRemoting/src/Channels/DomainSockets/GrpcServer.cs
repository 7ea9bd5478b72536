/*
 * Owns a running web host that serves gRPC on a domain socket, and on Close stops the host and
 * removes the socket file. GrpcServerFactory hands it the host and path through Initialize. Until
 * then Close does nothing.
 */
using Microsoft.AspNetCore.Builder;
using System;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	public class GrpcServer : IGrpcServer, IGrpcServerInitialize
	{
		private readonly IDomainSocketCleanupService mSocketCleanupService;

		private WebApplication mServer;
		private string mSocketPath;

		public GrpcServer(IDomainSocketCleanupService socketCleanupService)
		{
			mSocketCleanupService = socketCleanupService;
		}

		#region IGrpcServerInitialize Members

		public void Initialize(WebApplication server, string socketPath)
		{
			// A null host throws before the path is checked. An empty path throws after mServer is
			// already set.
			mServer = server ?? throw new ArgumentNullException(nameof(server));

			if (string.IsNullOrEmpty(socketPath))
			{
				throw new ArgumentNullException(nameof(socketPath));
			}
			mSocketPath = socketPath;
		}
		#endregion

		#region IGrpcServer Members

		public void Close()
		{
			if (mServer == null)
			{
				return;
			}

			// The host is disposed synchronously before the file is deleted, freeing the path for
			// a later server. A second Close returns early because mServer is null.
			mServer.DisposeAsync().GetAwaiter().GetResult();
			mServer = null;
			mSocketCleanupService.CloseSocket(mSocketPath);
		}

		#endregion
	}
}
