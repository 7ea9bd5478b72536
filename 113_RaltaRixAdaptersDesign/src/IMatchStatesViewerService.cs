using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    /// Represents a service for viewing <see cref="MatchState"/>s information 
    /// graphically, including their attribute information and hierarchical structure, if any.
    /// </summary>
    public interface IMatchStatesViewerService {
        /// <summary>
        /// Unlike IMatchStateGenerator, this takes the ControlBase class rather than IControl.
        /// </summary>
        void ViewMatchStates(ControlBase controlBase);
    }
}
