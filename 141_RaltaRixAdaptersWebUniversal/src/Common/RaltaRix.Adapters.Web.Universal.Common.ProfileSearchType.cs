using System;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Class which encapsulates how to search for a list of profiles
    /// </summary>
    [Flags]
    internal enum ProfileSearchType
    {
        /// <summary>
        /// The default
        /// </summary>
        Default = 0,
        /// <summary>
        /// Search for Locally installed extension settings profiles
        /// </summary>
        LocalExtensionSettings = 0x01,
        /// <summary>
        /// Pass system:true to chrome.runtime.connect
        /// </summary>
        IncludeAllUsers = 0x02
    }
}
