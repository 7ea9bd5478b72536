/*
 * Reads the match state keys a component carries. GetKeys takes the component's "MatchStates"
 * property string, deserializes it into a MatchStateDictionary and returns its keys, and
 * GetFriendlyNameForKey searches those keys by Id. A blank property or a null deserialization
 * result gives an empty key list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications;
using Torrovio.RaltaRix.Applications.Models;
using Torrovio.RaltaRix.Applications.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Design.Services
{
    /// <inheritdoc cref="IMatchStateKeyService"/>
    [Service(typeof(IMatchStateKeyService), ServiceType.Singleton, SupportedContainers.Application | SupportedContainers.OptimizedApplication)]
    public class MatchStateKeyService : IMatchStateKeyService
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ISerializerService mSerializerService;

        public MatchStateKeyService(IComponentInfoService componentInfoService, ISerializerService serializerService)
        {
            mComponentInfoService = componentInfoService;
            mSerializerService = serializerService;
        }

        /// <inheritdoc />
        public string GetFriendlyNameForKey(ComponentIdentity componentId, string keyId)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }

            IEnumerable<MatchStateKey> stateKeys = GetKeys(componentId);
            // Ids are compared ordinally and case-sensitively, and the first key with that id
            // wins. Null is returned when none matches; for example, keyId "k2" against keys [k1]
            // gives null.
            MatchStateKey item = stateKeys.FirstOrDefault(k => k.Id == keyId);
            return item?.FriendlyName;
        }

        public IEnumerable<MatchStateKey> GetKeys(ComponentIdentity componentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            // This is the same property name that MatchStatesViewerService writes and
            // MatchStateMonitorService watches.
            string matchStatesSerialzed = mComponentInfoService.GetPropertyValue<string>(componentId, "MatchStates");
            if (string.IsNullOrWhiteSpace(matchStatesSerialzed))
            {
                return Array.Empty<MatchStateKey>();
            }

            var dict = mSerializerService.Deserialize<MatchStateDictionary>(matchStatesSerialzed);

            if (dict == null)
            {
                return Array.Empty<MatchStateKey>();
            }

            return dict.GetMatchStateKeys();
        }
    }
}
