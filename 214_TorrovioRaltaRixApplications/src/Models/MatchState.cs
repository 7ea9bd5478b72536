/*
 * A node in a tree of match flags keyed by component id, serialized to JSON with its children,
 * while the parent link and display name are left out of the output. Setting the matched flag
 * raises a property-changed notification, and removal walks the tree by component id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.RaltaRix.Applications.Models
{

    public class MatchState : ModelBindableBase
    {
        private bool mIsMatched;
        [JsonProperty("componentId")]
        public string CompId { get; set; }

        [JsonProperty("matched")]
        public bool Matched
        {
            get
            {
                return mIsMatched;
            }
            set
            {
                mIsMatched = value;
                RaisePropertyChanged(nameof(Matched));
            }
        }

        [JsonIgnore]
        public string ComponentName { get; set; }

        [JsonIgnore]
        public MatchState ParentMatched { get; set; }

        public void AddChildMatchState(MatchState childMatchState)
        {
            ChildMatchStates.Add(childMatchState);
        }

        /// <summary>
        /// Removes the direct child with this component id if there is one, the last such child
        /// when several match, and otherwise searches each child's subtree recursively. The removal
        /// comes after the loop so that the list is not changed while it is being enumerated.
        /// </summary>
        public void RemoveMatchState(string compId)
        {
            MatchState deleteState = null;
            foreach (MatchState matchState in ChildMatchStates)
            {
                if (matchState.CompId == compId)
                {
                    deleteState = matchState;
                }
            }
            if (deleteState != null)
            {
                ChildMatchStates.Remove(deleteState);
            }
            else
            {
                foreach (MatchState matchState in ChildMatchStates)
                {
                    matchState.RemoveMatchState(compId);
                }
            }
        }

        [JsonProperty("children")]
        public IList<MatchState> ChildMatchStates { get; set; } = new List<MatchState>();
    }
}
