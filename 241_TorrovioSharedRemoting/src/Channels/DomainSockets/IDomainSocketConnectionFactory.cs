namespace Torrovio.Shared.Remoting.Channels.DomainSockets
{
	/// <summary>
	/// Creates socket connections.
	/// </summary>
	public interface IDomainSocketConnectionFactory
	{
		/// <summary>
		/// Creates a socket channel.
		/// </summary>
		/// <param name="socketName">Name of socket.</param>
		/// <returns>Socket channel.</returns>
		IGrpcChannel CreateChannel(string socketName);
	}
}
