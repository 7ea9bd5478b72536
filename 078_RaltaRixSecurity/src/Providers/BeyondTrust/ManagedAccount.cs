/*
 * Holds the data for one managed account: system and account identifiers and names, application
 * details, release durations and change information. Nullable ints and bools let absent values
 * stay null instead of becoming zero or false, and dates are kept as raw strings.
 */
namespace RaltaRix.Security.Providers.BeyondTrust
{
    internal class ManagedAccount
    {
        public int? PlatformID { get; set; }

        public int SystemId { get; set; }

        public string SystemName { get; set; }

        public string InstanceName { get; set; }

        public string DomainName { get; set; }

        public int AccountID { get; set; }

        public string AccountName { get; set; }

        public string ApplicationID { get; set; }

        public string ApplicationDisplayName { get; set; }

        public int? MaximumReleaseDuration { get; set; }

        public int? DefaultReleaseDuration { get; set; }

        public string LastChangeDate { get; set; }

        public string NextChangeDate { get; set; }

        public bool? IsChanging { get; set; }

        public bool? IsISAAccess { get; set; }

        public string PreferredNodeID { get; set; }
    }
}
