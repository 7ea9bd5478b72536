/*
 * A container of targets that is also a service provider. It creates targets from a Type,
 * enumerates every target, nests child containers, and raises events as targets are created and
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Adapters
{
    public interface ITargetContainer : IContainer, IServiceProvider
    {
        IComponent Parent { get; }
        IEnumerable<ITarget> All { get; }
        ITarget CreateTarget (Type targetClass);
        void AddContainer(ITargetContainer child);
        void RemoveContainer(ITargetContainer child);

        event TargetEventHandler TargetCreated;
        event TargetEventHandler TargetDestroyed;
    }
}
