/*
 * Contract for remembering values read from or written to controls, keyed by target, and for
 * looking them up again.
 */
using System.Collections.Generic;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;

namespace Torrovio.Recording.Services
{
    public interface IControlAccessMonitor
    {
        void NotifyControlAccessed(TargetInfo targetInfo, object value);
        /// <summary>
        /// Follows the Try pattern: the bool result reports success and the value comes back
        /// through the out parameter.
        /// </summary>
        bool TryGetData(object targetId, out object value);
        IEnumerable<TargetDataInfo> FindMatches(System.Type valueType, object value);
        bool TryGetDataInfo(object targetId, out TargetDataInfo dataInfo);
        void ClearControlAccessDictionary();
    }
}
