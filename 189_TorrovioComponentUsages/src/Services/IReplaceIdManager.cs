/*
 * Holds a replace target identity and raises an event when it is updated.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.Component.Usages.Services
{
    public interface IReplaceIdManager
    {
        event EventHandler ReplaceIdUpdated;
        ComponentIdentity ReplaceId { get; set; }
    }
}
