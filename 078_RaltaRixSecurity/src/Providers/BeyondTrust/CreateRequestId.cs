/*
 * Carries the system and account ids for a request together with its application id and reason.
 * AccessType is always "View", DurationMinutes is always 120, and ConflictOption defaults to
 * "reuse".
 */
namespace RaltaRix.Security.Providers.BeyondTrust
{
    internal class CreateRequestId
    {
        public int SystemId { get; set; }
        public int AccountId { get; set; }

        public string AccessType { get { return "View"; } }
        public int DurationMinutes { get { return 120; } }
        public string ApplicationId { get; set; }
        public string Reason { get; set; }
        public string ConflictOption { get; set; } = "reuse";
    }
}
