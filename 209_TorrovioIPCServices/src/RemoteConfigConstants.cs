using System.Diagnostics;

namespace Torrovio.IPC.Services
{
	internal static class RemoteConfigConstants
	{
		public enum Methods
		{
			GetFileLocation = 3
		};

		/// <summary>
		/// The process id makes the name unique per host, e.g. "Torrovio.Endpoint.Config_4120".
		/// </summary>
		public static readonly string ConfigServerName = $"Torrovio.Endpoint.Config_{Process.GetCurrentProcess().Id}";
		public static readonly string VersionString = "1.0";
	}
}
