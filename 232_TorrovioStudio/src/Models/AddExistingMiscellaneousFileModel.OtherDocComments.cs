namespace Torrovio.Studio.Models
{
	/// <summary>
	/// Class which has data regarding miscellaneous file to be added to file workspace.
	/// </summary>
	public class AddExistingMiscellaneousFileModel
	{
		/// <summary>
		/// Gets or sets the existing file path of the miscellaneous file that could be added to the workspace item.
		/// </summary>
		public string ExistingFilePath { get; set; }

		/// <summary>
		/// Gets or sets the new name of the miscellaneous file to be added to workspace item.
		/// </summary>
		public string NewName { get; set; } 
	}
}
