namespace Torrovio.IPC.Services.FileResolution
{
	/// <summary>
	/// Response of BaseFileResolutionService.GetFileLocation
	/// </summary>
	public class ResolvedFileLocation
	{
		/// <summary>
		/// Holds the override's result unchanged, serialized under the ImagePath key.
		/// </summary>
		public string ImagePath { get; set; }
	}
}
