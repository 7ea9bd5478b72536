using System;
using System.Collections.Generic;
using System.Security;

namespace Torrovio.Updater.Models.Package
{
    public class PackageDownloadManifest : IDisposable
    {
        public bool IsBasicAuth { get; set; } = false;

        public string? UserName {get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(SecureStringJsonConverter))]
        public SecureString? Password { get; set; }

        public List<CommonPackageManifest> PackageManifests { get; } = new List<CommonPackageManifest>();

        public bool AllowRunWithNoPackage { get; set; }
        
        public bool RunOffline { get; set; }

        public void Dispose()
        {
            if (this.Password != null)
            {
                this.Password.Dispose();
                this.Password = null;
            }

            this.UserName = null;
        }
    }
}
