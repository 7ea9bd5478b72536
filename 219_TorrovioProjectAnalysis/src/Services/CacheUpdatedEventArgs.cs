/*
 * Carries the set of files whose cached information changed; the sequence reference is kept as
 * passed in, so it may be lazy or null.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.Shared;

namespace Torrovio.ProjectAnalysis.Services
{
    public class CacheUpdatedEventArgs : EventArgs
    {
        public CacheUpdatedEventArgs(IEnumerable<FileInformation> updatedFiles)
        {
            this.UpdatedFiles = updatedFiles;
        }

        public IEnumerable<FileInformation> UpdatedFiles { get; private set; }
    }
}
