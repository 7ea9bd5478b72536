using System;

namespace Torrovio.RpaService.Scheduler
{
    /// <summary>
    /// Windows user names as the scheduler compares them and hands them to the task scheduler.
    /// </summary>
    public static class UserHelper
    {
        private const string LOCAL_DOMAIN = ".";
        private const string SERVICE_ACCOUNTS_DOMAIN = "NT AUTHORITY";

        /// <summary>
        /// The 'domain\user' name of a Windows user; a local domain ('.' or none) is the machine's name.
        /// </summary>
        /// <param name="domain">The user's domain.</param>
        /// <param name="userName">The user's name.</param>
        /// <param name="allowSystemAccount">False to give an empty name for the system and service accounts
        /// (NT AUTHORITY), which are no interactive user.</param>
        /// <returns>The name, or string.Empty when there is no user.</returns>
        public static string GetUserName(string domain, string userName, bool allowSystemAccount = true)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(domain) || domain == LOCAL_DOMAIN)
            {
                domain = Environment.MachineName;
            }

            if (!allowSystemAccount && domain.Equals(SERVICE_ACCOUNTS_DOMAIN, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            return domain + "\\" + userName;
        }
    }
}
