using System;
using System.Collections.Generic;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Service for keeping track of newly created (running) <see cref="ITarget"/> instances.
    /// </summary>
    /// <typeparam name="T"> 
    ///   The <see cref="Type"/> of <see cref="ITarget"/> that this service will track.
    /// </typeparam>
    public interface IRunningTargetListService<T> {
        /// <summary>
        ///   Adds a 'running' target to the list of targets managed by this <see cref="IRunningTargetListService{T}"/>.
        /// </summary>
        /// <param name="target">The <typeparamref name="T"/> target to add.</param>
        void AddTarget(T target);

        /// <summary>
        ///   Gets a list of targets.
        /// </summary>
        IList<T> Targets { get; }

        /// <summary>    
        ///   Occurs when a newly running target has been created.
        /// </summary>
        event TargetEventHandler TargetCreated;

        /// <summary>
        ///   Occurs when a targt has been destroyed.
        /// </summary>
        event TargetEventHandler TargetDestroyed;
    }
}
