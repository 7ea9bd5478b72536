/*
 * Holds the root match states that serialize as the matchStates JSON array, fills in missing names
 * and ids when a state is added, and looks states up by id. A key is a small handle holding an id
 * and a name for picking a state, and its equality follows the id alone.
 */
using Torrovio.RaltaRix.Applications.Converters;
using Newtonsoft.Json;
using RaltaRix.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using RaltaRix.Utils.Extensions;

namespace Torrovio.RaltaRix.Applications.Models
{
    public class MatchStateDictionary
    {
        [JsonProperty("matchStates")]
        public List<RootMatchState> MatchStates { get; set; } = new List<RootMatchState>();

        /// <summary>
        /// Before appending, a blank friendly name gets the first free MatchStateN name and a blank
        /// id gets a new GUID string.
        /// </summary>
        public void AddMatchState(RootMatchState value)
        {
            if (string.IsNullOrWhiteSpace(value.FriendlyName))
            {
                value.FriendlyName = GetNewFriendlyName();
            }
            if (string.IsNullOrWhiteSpace(value.Id))
            {
                value.Id = Guid.NewGuid().ToString();
            }
            MatchStates.Add(value);
        }

        public List<MatchStateKey> GetMatchStateKeys()
        {
            return MatchStates.Select(m => new MatchStateKey
            {
                FriendlyName = m.FriendlyName,
                Id = m.Id
            }).ToList();
        }

        /// <summary>
        /// Returns the first root whose id matches, or null if none does.
        /// </summary>
        public MatchState GetMatchState(string id)
        {
            return MatchStates.FirstOrDefault(m => m.Id == id);
        }

        public MatchState GetMatchState(MatchStateKey key)
        {
            return GetMatchState(key.Id);
        }

        /// <summary>
        /// Root states are never removed here; only descendants with the component id are removed
        /// from each root's tree.
        /// </summary>
        public void RemoveMatchState(string compId)
        {
            foreach (var matchState in MatchStates)
            {
                matchState.RemoveMatchState(compId);
            }
        }

        /// <summary>
        /// Counts up from 1 until a name is unused, comparing without regard to case: with
        /// MatchState1 and matchstate2 present, the result is MatchState3.
        /// </summary>
        private string GetNewFriendlyName()
        {
            int counter = 1;
            string uniqueName = string.Empty;
            while (string.IsNullOrEmpty(uniqueName))
            {
                string testName = $"MatchState{counter}";
                if (!MatchStates.Any(i => i.FriendlyName.EqualsIgnoreCase(testName)))
                {
                    uniqueName = testName;
                }
                else
                {
                    counter++;
                }
            }
            return uniqueName;
        }
    }

    [TypeConverter(typeof(MatchStateKeyConverter))]
    [ControlBoundParameter]
    public class MatchStateKey
    {

        public string FriendlyName { get; set; } = string.Empty;

        public string Id { get; set; } = string.Empty;

        public MatchStateKey() { }

        public MatchStateKey(string id)
        {
            Id = id;
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(FriendlyName))
                return FriendlyName;

            return Id;
        }

        /// <summary>
        /// Keys are equal when their ids match, whatever the friendly name, so a key built from an
        /// id alone matches a key carrying the same id and a name.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is MatchStateKey key && key.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
