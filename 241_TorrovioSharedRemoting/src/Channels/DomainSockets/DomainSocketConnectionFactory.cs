/*
 * Builds gRPC channels that reach a server over a Unix domain socket in the system temp directory
 * instead of TCP. CreateChannel turns socketName into a path. The SocketsHttpHandler's
 * ConnectCallback then opens a socket to that path for each HTTP/2 connection the channel makes,
 * so the HTTP address is never dialled.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Grpc.Net.Client;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	[ExcludeFromCodeCoverage]
	public class DomainSocketConnectionFactory : IDomainSocketConnectionFactory
	{
		public IGrpcChannel CreateChannel(string socketName)
		{
			if (string.IsNullOrEmpty(socketName))
			{
				throw new ArgumentNullException(nameof(socketName));
			}

			// For example, socketName "srv" with temp path "/tmp/" gives "/tmp/srv".
			// DomainSocketServerFactory uses the same formula, so both sides meet on one file.
			var path = Path.Combine(Path.GetTempPath(), socketName);

			var endPoint = new UnixDomainSocketEndPoint(path);

			var helper = new ConnectionHelper(endPoint);
			var socketsHttpHandler = new SocketsHttpHandler
			{
				ConnectCallback = helper.ConnectAsync
			};

			// GrpcChannel returned trims off the address, so it doesn't matter what address we use.
			var channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
			{
				HttpHandler = socketsHttpHandler
			});

			return new GrpcChannelWrapper(channel);
		}

		private class ConnectionHelper
		{
			private readonly EndPoint mEndPoint;

			public ConnectionHelper(EndPoint endPoint)
			{
				mEndPoint = endPoint;
			}

			public async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext connectionContext, CancellationToken cancellationToken = default)
			{
				var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);

				try
				{
					await socket.ConnectAsync(mEndPoint, cancellationToken).ConfigureAwait(false);

					// Passing true makes the stream own the socket, so disposing the stream closes
					// the socket.
					return new NetworkStream(socket, true);
				}
				catch
				{
					// If connecting fails or is cancelled, the socket is disposed before
					// rethrowing, so its handle does not outlive the attempt.
					socket.Dispose();
					throw;
				}
			}
		}
	}
}
