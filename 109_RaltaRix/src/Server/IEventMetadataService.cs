/*
 * Reads and saves event metadata filtered by EventMetadataOrigin, and looks up processes and their
 * metadata by Guid key.
 */
using System;
using System.Collections.Generic;

using RaltaRix.Server.Events;

namespace RaltaRix.Server
{
    public interface IEventMetadataService
    {
        EventMetadata ReadEventMetadata(EventMetadataOrigin originFilter);
        /// <summary>
        /// Save takes both the items to save and the deleted ones, and returns the resulting
        /// metadata through savedMetadata along with a bool result.
        /// </summary>
        bool SaveEventMetadata(EventMetadataOrigin metadataOrigin, EventMetadata saveMetadata, EventMetadata deletedMetadata,
            out EventMetadata savedMetadata);
        IEnumerable<IProcess> GetAllProcesses();
        /// <summary>
        /// excludeInternal lets a caller leave out metadata items whose IsInternal flag is set.
        /// </summary>
        IEnumerable<IEventMetadata> GetProcessMetadata(Guid processKey, bool excludeInternal);
        IProcess GetProcess(Guid processKey);
    }
}
