using System.ComponentModel;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package
{
	/// <summary>
	/// Package manifest used to serialize deployments for 3.x environments.
	/// </summary>
	internal class Runtime3PackageManifest : CommonPackageManifest
	{
		#region Public properties
		/// <summary>
		/// The project id of the project to retrieve from a deployment manager
		/// </summary>
		[JsonProperty("Id")]
		public string ProjectId { get; set; }
		/// <summary>
		/// The package name (only used for displaying messages)
		/// </summary>
		[JsonProperty("Name")]
		public override string PackageName { get; set; }
		/// <summary>
		/// The project type of the runtime to retrieve from a deployment manager.
		/// </summary>
		[JsonProperty("ProjectType")]
		[DefaultValue(Runtime3ProjectType.Runtime)]
		public Runtime3ProjectType ProjectType { get; set; }
		#endregion
	}
}
