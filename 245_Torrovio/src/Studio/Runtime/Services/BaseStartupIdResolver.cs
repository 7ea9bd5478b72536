/*
 * Base for resolvers that split a full startup id list by context, with each subclass supplying
 * the full list.
 */
using System.Collections.Generic;
using System.Linq;

using RaltaRix.Design;
using Torrovio.RaltaRix.Services;

using Torrovio.Runtime.Core.Services;

namespace Torrovio.Studio.Runtime.Services
{
    public abstract class BaseStartupIdResolver : IStartupIdResolver
    {
        private readonly IContextHelperService mContextHelper;

        public abstract IEnumerable<ComponentIdentity> GetStartupIds();

        private protected BaseStartupIdResolver(IContextHelperService contextHelper)
        {
            mContextHelper = contextHelper;
        }

        public IEnumerable<ComponentIdentity> GetStartupIds(string contextId)
        {
            IEnumerable<ComponentIdentity> allIds = GetStartupIds();

            IEnumerable<ComponentIdentity> ids = allIds.Where(id => mContextHelper.GetContextId(id.ToString()) == contextId);

            // For a null or empty contextId, ids whose context id equals that value are joined by
            // Union with every id that is itself a context, so the main runtime also gets the
            // contexts to start. For a given contextId, context ids are removed from the matches.
            if (string.IsNullOrEmpty(contextId))
            {
                ids = ids.Union(allIds.Where(id => mContextHelper.IsContext(id.ToString())));
                return ids;
            }

            return ids.Where(id => !mContextHelper.IsContext(id.ToString()));
        }
    }
}
