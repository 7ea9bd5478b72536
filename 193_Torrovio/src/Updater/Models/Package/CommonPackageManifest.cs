using System;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package
{
	/// <summary>
	/// Common package manifest class used an an abstraction to serialize different version of manifests.
	/// </summary>
	internal class CommonPackageManifest
	{
		#region public properties
		/// <summary>
		/// The name of the package
		/// </summary>
		public virtual string PackageName { get; set; }
		/// <summary>
		/// The location of the package.
		/// </summary>
		public virtual string PackageLocation { get; set; }
		/// <summary>
		/// The version of the package
		/// </summary>
		[JsonConverter(typeof(VersionJsonConverter))]
		public virtual Version RuntimeVersion { get; set; }
		/// <summary>
		/// The runtime product name of the package.
		/// </summary>
		public virtual string RuntimeProductName { get; set; }
		/// <summary>
		/// The assignment definition as json.  
		/// This may contain system variables (i.e. $$DATEISO) or user variables from different apps
		/// that will be resolved by the retriever (i.e. &lt;SystemVariable.DATEISO&gt;, &lt;Request.PARAMETER&gt;)
		/// <para/>
		/// This can be null if the package is meant to be retrieved by location rather then be normalized.
		/// </summary>
		public virtual string AssignmentJson { get; set; }
		#endregion
	}
}
