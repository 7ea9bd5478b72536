/*
 * An ApplicationException subtype that carries only a message string and adds no other data.
 */
using System;

namespace RaltaRix.Connectors.Citrix.Tcp
{
	/// <summary>
	/// Summary description for TcpOpClientException.
	/// </summary>
	public class TcpOpClientException: ApplicationException
	{
		public TcpOpClientException(string message) : base(message)
		{
		}
	}
}
