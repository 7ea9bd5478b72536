using System.ComponentModel;
using Newtonsoft.Json;
namespace Torrovio.Updater.Models.Package
{
	/// <summary>
	/// Package manifest used to serialize deployments for 2.x environments.
	/// </summary>
	internal class Runtime2PackageManifest : CommonPackageManifest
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
		[DefaultValue(Runtime2ProjectType.Runtime)]
		public Runtime2ProjectType ProjectType { get; set; }
		#endregion
	}
}
