/*
 * Holds the settings of one Citrix context as plain read-write properties. Some properties carry
 * MatchContextPropertyAttribute, which gives the name they are matched under; that name can differ
 * from the C# name, as ClientLocation does for CitrixClientLocation. Nothing here validates or
 * links the values. Every property starts at its type's default (null, false, zero or '\0') until
 * a caller sets it.
 */
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Citrix
{
    public class CitrixContextData
    {
        [MatchContextProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// UniqueId has no match attribute. The match name "UniqueId" sits on ContextUniqueId
        /// instead, so a lookup by that match name finds ContextUniqueId, not this property.
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// This is a non-persisted value that is used to uniquely identifier the context with the server.
        /// </summary>
        [MatchContextProperty("UniqueId")]
        public string ContextUniqueId { get; set; }

        public char ContextSuffix { get; set; }

        [MatchContextProperty("CitrixConnectionType")]
        public CitrixConnectionType CitrixConnectionType { get; set; }

        [MatchContextProperty("StorefrontUrl")]
        public string StorefrontUrl { get; set; }

        [MatchContextProperty("ShowCitrixPasswordDialog")]
        public bool ShowCitrixPasswordDialog { get; set; }
        [MatchContextProperty("CitrixApplicationName")]
        public string CitrixApplicationName { get; set; }

        [MatchContextProperty("CitrixRunLocal")]
        public bool CitrixRunLocal { get; set; }

        [MatchContextProperty("CitrixRunOffline")]
        public bool CitrixRunOffline { get; set; }

        [MatchContextProperty("UsePassthroughAuthentication")]
        public bool UsePassthroughAuthentication { get; set; }

        [MatchContextProperty("ClientLocation")]
        public string CitrixClientLocation { get; set; }

        /// <summary>
        /// IcaFileLocation has no MatchContextPropertyAttribute, unlike its neighbour
        /// IcaTempFolder. The same holds for the timeouts, SearchPath and the server and address
        /// properties further down.
        /// </summary>
        public string IcaFileLocation { get; set; }

        [MatchContextProperty("IcaTempFolder")]
        public string IcaTempFolder { get; set; }

        [MatchContextProperty("ProjectToLoad")]
        public string ProjectToLoad { get; set; }

        /// <summary>
        /// The startup timeout, ping interval and response wait are plain ints. No unit or range is
        /// checked here, and zero is their default.
        /// </summary>
        public int VcStartupTimeout { get; set; }
        public string SearchPath { get; set; }
        public int VcPingInterval { get; set; }
        public int CitrixMessageResponseWaitTimeout { get; set; }

        [MatchContextProperty("DialogDismissalEnabled")]
        public bool DialogDismissalEnabled { get; set; }
        /// <summary>
        /// The list is null until a caller assigns one; nothing in this class creates it.
        /// </summary>
        [MatchContextProperty("DialogDismissals")]
        public List<DismissalSpecification> DialogDismissals { get; set; }
        public bool FindCitrixServer { get; set; }
        public string CitrixServer { get; set; }
        public string DirectConnectAddress { get; set; }

        public string CitrixWebHostName { get; set; }

        public int Port { get; set; }

        public string CitrixLoginUrl { get; set; }
        public bool RunInWindow { get; set; }
        /// <summary>
        /// Value of this property is used by ICA File and ICA Information preview methods.
        /// </summary>
        public string ICAFileName { get; set; }
    }
}
