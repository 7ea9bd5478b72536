/*
 * Holds a list of filter rules and decides whether a URL or a profile string is accepted, choosing
 * domain or profile matching from the list's element type at run time. An empty list accepts
 * everything. Otherwise the input is tested against each rule in order, and the first match
 * accepts it; each decision is traced against the optional adapter. Equality and hashing compare
 * contents without regard to order, so two lists holding the same rules in different order are
 * equal and hash alike.
 */
using System;
using System.Collections.Generic;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using System.Linq;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Represents a list of strings to filter with to determine which web pages a universal web adapter should interact with.
    /// The strings support wildcards and regular expression.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(AcceptedListTypeConverter))]
    [System.Serializable]
    public class AcceptedObjectList<T> : List<T>
    {
        /// <summary>
        /// Returns true if the provided URL is accepted based on the URLs provided.
        /// </summary>
        /// <param name="obj">The domain or profile to check for a match</param>
        /// <param name="adapter">A <see cref="IAdapter"/> instance used for internal tracing.</param>
        /// <returns>True if the url passes any of the match conditions provided.</returns>
        public bool IsObjectAccepted(string obj, IAdapter adapter = null)
        {
            bool rc = false;
            // The runtime type test succeeds only when T is exactly AcceptedDomain or
            // AcceptedProfile; for any other element type neither branch runs and the input is
            // rejected with false, without tracing.
            if (this is List<AcceptedDomain>)
            {
                rc = IsDomainAccepted(obj, adapter);
            }
            else if (this is List<AcceptedProfile>)
            {
                rc = IsProfileAccepted(obj, adapter);
            }
            return rc;
        }

        /// <summary>
        /// Determines whether this instance equals the specified object
        /// </summary>
        /// <param name="obj">The object to compare this instance to.</param>
        /// <returns>True if the two objects are the same in value; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            AcceptedObjectList<T> otherList = obj as AcceptedObjectList<T>;
            if(otherList != null)
            {
                // Counts are compared first so that a longer list is never reported equal to a
                // shorter one whose items it contains.
                if(Count != otherList.Count)
                {
                    return false;
                }

                // Each item only has to appear somewhere in the other list, so order does not
                // matter; Contains compares with the elements' own Equals.
                return this.All(matchData => otherList.Contains(matchData));
            }
            
            // For anything that is not an AcceptedObjectList of the same T, the base reference
            // equality applies.
            return base.Equals (obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>An int that provides a unique hash code</returns>
        public override int GetHashCode()
        {
            int result = 0;
            foreach(T match in this)
            {
                // XOR ignores order, in line with Equals: items hashing to 5 and 3 give 6 in
                // either order, and an empty list hashes to 0.
                result ^= match.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// Return whether or not the supplied profile is registered with the supplied instance of the adapter.
        /// </summary>
        /// <param name="newProfile">The profile to determine acceptance of</param>
        /// <param name="adapter">A <see cref="IAdapter"/> instance used for internal tracing.</param>
        private bool IsProfileAccepted(string newProfile, IAdapter adapter=null)
        {
            string method = "AcceptedObjectList.IsProfileAccepted" ;
            
            // No rules means no restriction, so an empty list accepts every profile.
            if (Count == 0)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null,
                    method + ": This adapter accepts all profiles. Profile: " + newProfile +
                    ", has been accepted.");
                return true;
            }

            // Each element is cast with as, so the loop below sees the items as AcceptedProfile
            // rules.
            List<AcceptedProfile> acceptedProfiles = this.Select(x => x as AcceptedProfile).ToList();

            foreach(AcceptedProfile profileMatchData in acceptedProfiles)
            {
                // The first matching rule ends the search with true, and later rules are not
                // tried; a non-matching rule is traced at verbose level before moving on.
                bool isAccepted = profileMatchData.IsMatch(newProfile);

                if (isAccepted)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, adapter, null,
                    method + ": Profile: " + newProfile + ", has been accepted.");
                    return isAccepted;
                }
                Diagnostic.TraceVerbose(TraceCategory.WEB, adapter, null,
                    $"{method}: Document with profile: '{newProfile}' did not match Accepted profile: {profileMatchData}");

            }

            Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null,
                $"{method}: Profile: {newProfile}, does not match any of the {Count} Accepted profile(s).");
            return false;
        }
        

        /// <summary>
        /// Return whether or not the supplied URL matches one of the accepted domains of this list.
        /// </summary>
        /// <param name="url">The URI of the document</param>
        /// <param name="adapter">A <see cref="IAdapter"/> instance used for internal tracing.</param>
        private bool IsDomainAccepted(string url, IAdapter adapter = null)
        {
            string method = "AcceptedObjectList.IsDomainAccepted";

            if (Count == 0)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null,
                    method + ": This adapter accepts all domains. Document with URL: " + url + ", has been accepted.");
                return true;
            }

            Uri uri;

            try
            {
                uri = new Uri(url);
            }
            catch (System.UriFormatException exc)
            {
                Diagnostic.TraceError(TraceCategory.WEB, adapter, null,
                    method + ": URL: " + url + " could not be converted to a System.Uri");
                Diagnostic.PublishException(exc);
                return false;
            }

            List<AcceptedDomain> acceptedDomains = this.Select(obj => obj as AcceptedDomain).ToList();

            foreach (AcceptedDomain matchData in acceptedDomains)
            {
                bool accepted = false;

                accepted = matchData.IsMatch(uri.Host + uri.LocalPath);


                if (accepted)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null,
                        method + ": Document with URL: " + url + ", is an accepted url for this Adapter.");
                    return true;
                }
                
                Diagnostic.TraceVerbose(TraceCategory.WEB, adapter, null,
                    $"{method}: Document with URL: {url}, did not match Accepted Domain rule: {matchData}");

            }

            Diagnostic.TraceInfo(TraceCategory.WEB, adapter, null,
                    method + ": Document with URL: " + url + ", has been rejected by this Adapter");
            // Reached only when the list has rules and none of them matched.
            return false;
        }
    }
}
