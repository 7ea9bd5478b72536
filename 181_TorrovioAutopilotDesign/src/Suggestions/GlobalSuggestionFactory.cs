/*
 * Collects suggestions from every ISuggestionFactory that service discovery finds in this assembly
 * and merges them into one list. Factories are looked up once per instance and then reused. Each
 * factory is queried in turn, and one that throws is logged and skipped, so the others still
 * contribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions
{
    /// <inheritdoc/>
    [Service(typeof(IGlobalSuggestionFactory), ServiceType.Transient)]
    public class GlobalSuggestionFactory : IGlobalSuggestionFactory
    {
        /// <summary>
        /// Cached result of the discovery lookup; it stays null until GetSuggestionFactories first
        /// runs.
        /// </summary>
        private IEnumerable<ISuggestionFactory> mSuggestionFactories;
        private readonly IServiceDiscovery mServiceDiscovery;
        private readonly ILogger mLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalSuggestionFactory"/> class.
        /// </summary>
        /// <param name="serviceDiscovery">The service discovery service.</param>
        /// <param name="logger">The logger.</param>
        public GlobalSuggestionFactory(IServiceDiscovery serviceDiscovery, ILogger logger)
        {
            mServiceDiscovery = serviceDiscovery;
            mLogger = logger;
        }
        
        /// <inheritdoc/>
        public IEnumerable<IAutopilotSuggestion> GetCurrentSuggestions()
        {
            IEnumerable<ISuggestionFactory> suggestionFactories = GetSuggestionFactories();
            List<IAutopilotSuggestion> autopilotSuggestions = new List<IAutopilotSuggestion>();

            foreach (ISuggestionFactory suggestionFactory in suggestionFactories)
            {
                // The try also covers AddRange, so an exception raised while a lazily built
                // sequence is enumerated is caught and logged as well.
                try
                {
                    IEnumerable<IAutopilotSuggestion> suggestions = suggestionFactory.GetCurrentSuggestions();
                    // A null result counts as "no suggestions" rather than as an error.
                    if (suggestions != null)
                    {
                        autopilotSuggestions.AddRange(suggestions);
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError<GlobalSuggestionFactory>(StudioLoggerConsts.AI, ex, $"Error getting suggestions from factory {suggestionFactory.GetType().FullName}");
                }
            }

            return autopilotSuggestions;
        }

        private IEnumerable<ISuggestionFactory> GetSuggestionFactories()
        {
            if (mSuggestionFactories != null)
            {
                return mSuggestionFactories;
            }

            // The lookup is scoped to this assembly's simple name. OfType is deferred, so the
            // cached value is a filter over the sequence GetServices returned, and that filter is
            // applied again on each enumeration.
            mSuggestionFactories =
                mServiceDiscovery.GetServices(GetType().Assembly.GetName().Name, true, [typeof(ISuggestionFactory)])
                    .OfType<ISuggestionFactory>();

            return mSuggestionFactories;
        }
    }
}
