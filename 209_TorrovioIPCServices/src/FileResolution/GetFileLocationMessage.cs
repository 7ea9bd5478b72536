using System;

namespace Torrovio.IPC.Services.FileResolution
{
	/// <summary>
	/// Message passed to BaseFileResolutionService.GetFileLocation
	/// </summary>
	public class GetFileLocationMessage
	{
		/// <summary>
		/// Newtonsoft binds these members to the runtime's JSON keys by name.
		/// </summary>
		public string ImageName;
		public string Version;
		public string TFM;
		public string Token { get; set; }
	}
}
