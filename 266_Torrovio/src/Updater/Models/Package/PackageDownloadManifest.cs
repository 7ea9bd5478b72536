/*
 * Carries the package manifest list, download credentials and run flags. Dispose disposes and
 * drops the password and clears the user name.
 */
using System.Collections.Generic;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Updater.Models.Package;

internal class PackageDownloadManifest : IDisposable
{
    public List<CommonPackageManifest> PackageManifests { get; } = [];

    public bool IsBasicAuth { get; set; }
    public string? UserName { get; set; }

    [JsonConverter(typeof(SecureStringJsonConverter))]
    public SecureString? Password { get; set; }

    public bool AllowRunWithNoPackage { get; set; }
    public bool RunOffline { get; set; }

    public void Dispose()
    {
        if (Password != null)
        {
            Password.Dispose();
            Password = null;
        }
        UserName = null;
    }
}
