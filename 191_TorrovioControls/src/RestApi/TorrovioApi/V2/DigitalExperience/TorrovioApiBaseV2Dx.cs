using System;
using System.ComponentModel;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience {
    /// <summary>
    /// Builds FormattedServerUrl from ServerUrl, UseAlias and AliasName. Each of the three setters
    /// recomputes it, so they can be set in any order.
    /// </summary>
    public abstract class TorrovioApiBaseV2Dx : TorrovioApiBase {
        protected const string TORROVIO_URL_FORMAT_WITH_ALIAS = "{0}/app/{1}/api/application/v2";
        protected const string TORROVIO_URL_FORMAT_NO_ALIAS = "{0}/api/application/v2";
        private bool mUseAlias;
        private string mAliasName;

        /// <summary>
        /// Used internally for building API request
        /// </summary>
        [Category("Server")]
        public string FormattedServerUrl { get; private set; }

        /// <summary> 
        /// Set if you would like to request URL in format "http://<server>[:<port>]/app/<alias>/api/application/v2...."
        /// </summary>
        [Category("Server")]
        public bool UseAlias {
            get { return this.mUseAlias; }
            set {
                this.mUseAlias = value;
                this.UpdateFormattedUrl();
            }
        }

        /// <summary>
        /// Set if you would like to request URL in format "http://<server>[:<port>]/app/<alias>/api/application/v2...."
        /// </summary>
        [Category("Server")]
        public string AliasName {
            get { return this.mAliasName; }
            set {
                this.mAliasName = value;
                this.UpdateFormattedUrl();
            }
        }

        /// <summary>
        /// When inherited, returns the name of the API.
        /// </summary>
        public override string ApiName { get { return "V2 DX"; } }

        [Category("Server")]
        public override string ServerUrl {
            get {
                return base.ServerUrl;
            }
            set {
                base.ServerUrl = value?.TrimEnd('/');
                this.UpdateFormattedUrl();
            }
        }

        /// <summary>
        /// Updates the formatted URL.
        /// </summary>
        private void UpdateFormattedUrl() {
            // A null or blank server leaves nothing to build, so FormattedServerUrl is cleared.
            if (string.IsNullOrWhiteSpace(this.ServerUrl)) {
                this.FormattedServerUrl = null;
                return;
            }
            this.FormattedServerUrl = this.UseAlias
                ? string.Format(TORROVIO_URL_FORMAT_WITH_ALIAS, this.ServerUrl, this.AliasName)
                : string.Format(TORROVIO_URL_FORMAT_NO_ALIAS, this.ServerUrl);
        }
    }
}
