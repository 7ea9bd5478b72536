using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Studio.Models
{
	/// <summary>Represents file information.</summary>
	[DebuggerDisplay("Count = {Files.Count}")]
	public class FileInfoModel
	{
		/// <summary>Gets or sets the files.</summary>
		/// <value>The files.</value>
		public IList<FileInfoItemModel> Files { get; set; } = new List<FileInfoItemModel>();
	}
}
