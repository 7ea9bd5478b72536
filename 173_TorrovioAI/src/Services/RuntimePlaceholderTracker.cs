/*
 * Records a replacement id for each placeholder id and answers lookups; the first registration for
 * an id wins and later ones are ignored.
 */
using Torrovio.RaltaRix.AI;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;

namespace Torrovio.AI.Services
{
    [Service(typeof(IRuntimePlaceholderTracker), ServiceType.Transient, SupportedContainers.Runtime)]
    public class RuntimePlaceholderTracker : IRuntimePlaceholderTracker
    {
        private readonly Dictionary<string, string> mReplacedPlaceholders = new Dictionary<string, string>();

        /// <summary>
        /// Returns false for null or empty ids; otherwise TryGetValue sets replacementId, which is
        /// null on a miss.
        /// </summary>
        public bool GetReplacement(string placeholderId, out string replacementId)
        {
            replacementId = string.Empty;
            if (string.IsNullOrEmpty(placeholderId)) return false;
            return mReplacedPlaceholders.TryGetValue(placeholderId, out replacementId);
        }

        public void RegisterPlaceholderReplacement(string placeholderId, string replacementId)
        {
            if (string.IsNullOrEmpty(placeholderId)) throw new ArgumentNullException(nameof(placeholderId));
            // Duplicates are skipped silently, so re-registering an id with a new replacement
            // keeps the first.
            if (!mReplacedPlaceholders.ContainsKey(placeholderId)) mReplacedPlaceholders.Add(placeholderId, replacementId);
        }
    }
}
