/*
 * Wires up redirected events whenever a design component is added to the component dictionary.
 * Once Initialize subscribes, each addition looks up the redirected events owned by that component
 * and finds the source component each one points at. It then hands both to a fresh listener from
 * the DI provider. A missing source is logged as a warning and skipped.
 */
using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Shared;

namespace Torrovio.Core.ScopedMembers.Services;

[RaltaRix.Service(typeof(IRedirectedEventMonitor), ServiceType.Singleton, SupportedContainers.Contained)]
public class RedirectedEventMonitor : IRedirectedEventMonitor, RaltaRix.IStartupInitialization
{
    private readonly IComponentDictionaryService mComponentDictionary;
    private readonly IScopedMemberService mScopedMemberService;
    private readonly IDIProvider mDiProvider;
    private readonly ILogger mLogger;

    public RedirectedEventMonitor(
        IComponentDictionaryService componentDictionary,
        IScopedMemberService scopedMemberService,
        IDIProvider diProvider,
        ILogger logger)
    {
        mComponentDictionary = componentDictionary;
        mScopedMemberService = scopedMemberService;
        mDiProvider = diProvider;
        mLogger = logger;
    }

    /// <summary>
    /// Until this runs, no additions are observed.
    /// </summary>
    public void Initialize()
    {
        mComponentDictionary.DesignComponentAdded += ComponentDictionary_DesignComponentAdded;
    }

    private void ComponentDictionary_DesignComponentAdded(object? sender, DesignComponentEventArgs args)
    {
        // The added component's UniqueId serves as the owner id; the ! assumes the args always
        // carry a component.
        var events = mScopedMemberService.GetRedirectedEvents(args.DesignComponent!.UniqueId);

        if (events == null)
        {
            return;
        }

        foreach (var redirectedEventModel in events)
        {
            ProcessEvent(redirectedEventModel);
        }
    }

    private void ProcessEvent(Models.RedirectedEventModel redirectedEventModel)
    {
        // throwIfNotFound: false turns a missing source into null, which is handled below.
        var component = mComponentDictionary.Get(redirectedEventModel.DirectedFromId, throwIfNotFound: false);

        if (component == null)
        {
            mLogger.LogWarning<RedirectedEventMonitor>(
                RuntimeLoggerConsts.SCOPED_MEMBERS,
                $"Could not find component associated with redirected event: '{redirectedEventModel.EventPrototype.Name}'. CompId: {redirectedEventModel.DirectedFromId}");

            return;
        }

        // Each redirected event gets a new listener instance, and the monitor keeps no reference
        // to it.
        var eventListener = mDiProvider.GetInstance<IRedirectedEventListener>();
        eventListener.Initialize(redirectedEventModel, component);
    }
}
