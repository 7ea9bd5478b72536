using System;
using RaltaRix;
using Torrovio.Core.Shared;

namespace Torrovio.Core.ComponentServices
{
    public interface IDirectFileChangeService
    {
        event DesignComponentModifiedEventHandler DesignComponentModified;
        void BeginSuppressEvents();
        void EndSuppressEvents();
        void OnFileChanged(FileInformation modifiedFile);
    }
}
