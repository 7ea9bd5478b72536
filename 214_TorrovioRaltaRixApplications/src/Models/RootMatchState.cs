/*
 * A top-level match state with a friendly name and an id. Equality and hashing use the id, while
 * sorting orders states by friendly name without regard to case.
 */
using System;
using Newtonsoft.Json;

namespace Torrovio.RaltaRix.Applications.Models
{
    public class RootMatchState : MatchState, IComparable, IComparable<RootMatchState>
    {
        [JsonProperty("friendlyName")]
        public string FriendlyName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        public override bool Equals(object? obj)
        {
            return obj is RootMatchState state &&
                   state.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public int CompareTo(object? obj)
        {
            return Compare(obj as RootMatchState);
        }

        public int CompareTo(RootMatchState other)
        {
            return Compare(other);
        }

        /// <summary>
        /// Returns 0 when the other state or either name is null, so such states sort as equal;
        /// otherwise names compare ordinally ignoring case, so alpha against Beta gives a negative
        /// result. CompareTo(object) passes anything that is not a RootMatchState in as null.
        /// </summary>
        protected virtual int Compare(RootMatchState other)
        {
            if (other == null || FriendlyName == null || other.FriendlyName == null)
            {
                return 0;
            }
            return string.Compare(FriendlyName, other.FriendlyName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
