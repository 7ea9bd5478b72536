/*
 * Wraps a GrpcChannel behind IGrpcChannel, so callers can create code-first service proxies and
 * dispose the channel without using the gRPC client types. CreateGrpcService finds protobuf-net's
 * generic CreateGrpcService method by reflection and invokes it with the wrapped channel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

using Grpc.Net.Client;

using ProtoBuf.Grpc.Client;

namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	/// <summary>
	/// Wrapper for GrpcChannel.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class GrpcChannelWrapper : IGrpcChannel
	{
		private GrpcChannel mChannel;

		/// <summary>
		/// Constructs a GrpcChannelWrapper from a GrpcChannel object.
		/// </summary>
		/// <param name="channel">GrpcChannel.</param>
		public GrpcChannelWrapper(GrpcChannel channel)
		{
			mChannel = channel;
		}

		/// <summary>
		/// Gets a Grpc service object of type T.
		/// </summary>
		/// <typeparam name="T">Type of object.</typeparam>
		/// <returns>Grpc service object.</returns>
		public T CreateGrpcService<T>()
		{
			// Takes the first public static generic method named CreateGrpcService. It is invoked
			// with the channel and null for its second, optional parameter.
			var methodInfo = typeof(GrpcClientFactory).GetMethods(BindingFlags.Static | BindingFlags.Public).FirstOrDefault(m => m.Name == "CreateGrpcService" && m.IsGenericMethod);
			methodInfo = methodInfo.MakeGenericMethod(typeof(T));
			return (T)methodInfo.Invoke(null, new object[] { mChannel, null });
		}

		/// <summary>
		/// Disposes the channel.
		/// </summary>
		public void Dispose()
		{
			// After the first call the field is null, so repeated Dispose calls do nothing.
			if (mChannel != null)
			{
				mChannel.Dispose();
				mChannel = null;
			}
		}
	}
}
