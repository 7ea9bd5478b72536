using Torrovio.RaltaRix.Applications.Models;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Represents a service to dynamically generate <see cref="MatchState">MatchStates</see>.
    /// </summary>
    public interface IMatchStateGenerator {
        /// <summary>
        /// Returns an instance of <see cref="RootMatchState"/> representative of the hierarchical 
        /// structure of the supplied <see cref="MatchControl"/>.
        /// </summary>
        /// <param name="control">The <see cref="MatchControl"/> instance with child members represented 
        /// as a part of <see cref="RootMatchState"/> if any.</param>
        /// <returns>Returns <see cref="RootMatchState"/> having the hierarchical structure of the supplied 
        /// <see cref="MatchControl"/>.</returns>
        /// <remarks>If the benefit of re-using data structure is not utilized, GenerateMatchState() is a faster implementation.</remarks>
        RootMatchState GenerateMatchState(IControl control);
    }
}
