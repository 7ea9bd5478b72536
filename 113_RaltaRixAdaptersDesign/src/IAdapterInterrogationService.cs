
namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A service for interrogating (generating a <see cref="MatchState"/> 
    ///   for) portions of the UI screen on-the-fly.
    /// </summary>
    public interface IAdapterInterrogationService {
        /// <summary>
        /// Begins recording real-time match-state information.
        /// </summary>
        void StartRecording();

        /// <summary>
        /// Stops recording real-time match-state information.
        /// </summary>
        void StopRecording();

        /// <summary>
        ///   Starts the interrogation process.
        /// </summary>
        void StartInterrogation();

        /// <summary>
        ///   Halts the current interrogation.
        /// </summary>
        void StopInterrogation();
    }
}
