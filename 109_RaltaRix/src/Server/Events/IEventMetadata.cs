/*
 * Read-only description of one event metadata item: a Guid key, a name, its type and origin, and
 * an IsInternal flag.
 */
using System;

namespace RaltaRix.Server.Events
{
    public interface IEventMetadata
    {
        Guid MetadataKey { get; }
        string MetadataName { get; }
        EventMetadataType MetadataType { get; }
        EventMetadataOrigin MetadataOrigin { get; }
        bool IsInternal { get; }
    }
}
