/*
 * Produces the startup component identities as a single serialized string. The identities come
 * from the startup id resolver and are passed straight to the serializer service. The overload
 * with a context id hands that id to the resolver, so serialization is identical and only the
 * resolved identities can differ.
 */
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Design;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IStartupIdSerializer), ServiceType = ServiceType.External, SupportedContainers = SupportedContainers.Runtime)]
    public class StartupIdSerializer : IStartupIdSerializer
    {
        private readonly IStartupIdResolver mStartupIdResolver;
        private readonly ISerializerService mSerializerService;

        public StartupIdSerializer(IStartupIdResolver startupIdResolver, ISerializerService serializerService)
        {
            mStartupIdResolver = startupIdResolver;
            mSerializerService = serializerService;
        }

        public string GetSerializedStartupIds()
        {
            var startupIds = mStartupIdResolver.GetStartupIds();
            return mSerializerService.Serialize(startupIds);
        }

        public string GetSerializedStartupIds(string contextId)
        {
            var startupIds = mStartupIdResolver.GetStartupIds(contextId);
            return mSerializerService.Serialize(startupIds);
        }
    }
}
