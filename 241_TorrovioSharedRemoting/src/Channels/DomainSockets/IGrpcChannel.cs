using System;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	/// <summary>
	/// Wrapper for Grpc channel.
	/// </summary>
	public interface IGrpcChannel : IDisposable
	{
		/// <summary>
		/// Creates a Grpc service.
		/// </summary>
		/// <typeparam name="T">Type of Grpc service.</typeparam>
		/// <returns>Grpc service of type T.</returns>
		T CreateGrpcService<T>();
	}
}
