/*
 * Holds the JSON-bound settings for downloading update packages. These are basic-authentication
 * credentials, whether the update may run without a package or offline, and the list of package
 * manifests to fetch. The list has no setter, so deserialization fills the existing instance.
 * Disposing releases the password and clears the user name, so the object should be disposed as
 * soon as the download request is finished.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Newtonsoft.Json;


namespace Torrovio.Updater.Models.Package
{
	/// <summary>
	/// class to serialize the download packages step for the update process
	/// </summary>
	internal class PackageDownloadManifest : IDisposable
	{
		#region Public Properties
		/// <summary>
		/// Specify if the package download requires basic authentication.
		/// <para/>
		/// If false then the default credentials will be attempted to be used.
		/// </summary>
		public bool IsBasicAuth { get; set; }
		/// <summary>
		/// The user name to be used if basic authentication is specified.
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// The password to be used if basic authentication is specified.
		/// </summary>
		[JsonConverter(typeof(SecureStringJsonConverter))]
		public SecureString Password { get; set; }
		/// <summary>
		/// Specify if the update can run continue if a package is not required to be downloaded.
		/// </summary>
		public bool AllowRunWithNoPackage { get; set; }
		/// <summary>
		/// Specify if the update will run offline and if  false if no package is available then the update will fail.
		/// </summary>
		public bool RunOffline { get; set; }
		/// <summary>
		/// The packages to be downloaded for the update process
		/// </summary>
		public List<CommonPackageManifest> PackageManifests { get; } = new List<CommonPackageManifest>();
		#endregion
		#region IDisposable implementation
		/// <summary>
		/// Dispose of the SecureString immediately once the package download request is finished (i.e null the password).
		/// </summary>
		public void Dispose()
		{
			// The password is null when it was absent or empty in the JSON, so there may be
			// nothing to dispose.
			if (Password is not null)
			{
				Password.Dispose();
				// Setting the property to null after Dispose keeps a second Dispose call from
				// touching an already-disposed SecureString.
				Password = null;
			}
			UserName = null;
		}
		#endregion
	}
}
