/*
 * Hosts a gRPC service type T on a Unix domain socket using ASP.NET Core Kestrel and returns an
 * IGrpcServer that can stop it. It deletes any stale socket file and serves HTTP/2 on the socket.
 * It copies the shared server channel, the compression service and the optional distributor and
 * event receiver from the application container into the web host's services, so T can be
 * constructed with them. It then maps T, starts the host and wraps it through IGrpcServerFactory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

using ProtoBuf.Grpc.Server;

using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Server;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	[ExcludeFromCodeCoverage]
	public class DomainSocketServerFactory : IDomainSocketServerFactory
	{
		private readonly IDomainSocketCleanupService mSocketCleanupService;
		private readonly IGrpcServerFactory mServiceFactory;
		private readonly IDIProvider mDIProvider;

		public DomainSocketServerFactory(IDomainSocketCleanupService socketCleanupService, IGrpcServerFactory serviceFactory, IDIProvider diProvider)
		{
			mSocketCleanupService = socketCleanupService;
			mServiceFactory = serviceFactory;
			mDIProvider = diProvider;
		}

		public IGrpcServer Create<T>(string serverName)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				throw new ArgumentNullException(nameof(serverName));
			}

			// This is the same path formula as DomainSocketConnectionFactory, so a channel created
			// with serverName reaches this socket.
			var socketPath = Path.Combine(Path.GetTempPath(), serverName);

			// Binding a Unix socket fails if its file already exists, so a file left behind at
			// this path is removed first.
			mSocketCleanupService.CloseSocket(socketPath);

			var builder = WebApplication.CreateBuilder();
			builder.Services.AddCodeFirstGrpc();
			builder.WebHost.ConfigureKestrel(serverOptions =>
			{
				serverOptions.ListenUnixSocket(socketPath, listenOptions =>
				{
					// Only HTTP/2 is served, because gRPC requires it and a plain socket offers no
					// TLS negotiation to choose a protocol per connection.
					listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http2;
				});
			});

			// Instances are resolved from the application container and added as ready objects, so
			// the web host shares them rather than building its own. For a server this is the
			// singleton DomainSocketServerChannel.
			var server = mDIProvider.GetInstance<IServerChannel>();
			builder.Services.AddSingleton(server);

			var compressionService = mDIProvider.GetInstance<IRemotingCompressionService>();
			builder.Services.AddSingleton(compressionService);

			// The distributor and event receiver are optional here. GrpcRemotingServer needs
			// IDistributor and GrpcRemotingClient needs IEventReceiver, so each only has to exist
			// where the matching service is hosted.
			var distributor = mDIProvider.TryGetInstance<IDistributor>();
			if (distributor != null)
			{
				builder.Services.AddSingleton(distributor);
			}

			var eventReceiver = mDIProvider.TryGetInstance<IEventReceiver>();
			if (eventReceiver != null)
			{
				builder.Services.AddSingleton(eventReceiver);
			}

			var app = builder.Build();

			// MapGrpcService is closed over T at run time through reflection, because Create<T>
			// places no constraint on T for a direct generic call.
			var methodInfo = typeof(GrpcEndpointRouteBuilderExtensions).GetMethod("MapGrpcService", BindingFlags.Static | BindingFlags.Public);
			methodInfo = methodInfo.MakeGenericMethod(typeof(T));
			methodInfo.Invoke(null, new object[] { app });

			app.MapGet("/", () => "Communication with gRPC endpoints must be made through a gRPC client. To learn how to create a client, visit: https://go.microsoft.com/fwlink/?linkid=2086909");

			// This blocks until the host has started listening, so the socket accepts connections
			// once Create returns.
			app.StartAsync().Wait();

			var result = mServiceFactory.Create(app, socketPath);
			return result;
		}
	}
}
