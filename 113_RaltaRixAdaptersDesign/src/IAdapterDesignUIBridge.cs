using Torrovio.Shared;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   An interface for associating a UI experience with the data bound 
    ///   Process/Tools in the RaltaRix Ecosystem.
    /// </summary>
    public interface IAdapterDesignUIBridge {
        /// <summary>
        ///   Request that the associate UI display or activate the Targets tab.
        /// </summary>
        void ActivateTargetsTab();
    }
}
