/*
 * Subscribes to a real event on a source component and re-raises each firing through the scoped
 * event service, under the owner's id and the redirected name. Initialize must run first. It
 * resolves the event, builds a delegate of that event's handler type bound to the private
 * EventReceived, and attaches it. Dispose detaches that same delegate.
 */
using Torrovio.RaltaRix;
using RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Services;
using RaltaRix.Utils;
using Torrovio.Core.ScopedMembers.Models;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services;

[RaltaRix.Service(typeof(IRedirectedEventListener), ServiceType.Transient, SupportedContainers.Contained)]
public class RedirectedEventListener : IRedirectedEventListener, IDisposable
{
    private readonly IScopedEventService mScopedEventService;
    private readonly IScopedMemberResolver mMemberResolver;
    private RedirectedEventModel mRedirectedEventModel = null!;
    private EventInfo mRedirectedEventInfo = null!;
    private object mRedirectedObject = null!;
    private Delegate mEventHandler = null!;

    public RedirectedEventListener(
        IScopedEventService scopedEventService,
        IScopedMemberResolver memberResolver)
    {
        mScopedEventService = scopedEventService;
        mMemberResolver = memberResolver;
    }

    public void Dispose()
    {
        // The null-conditional skips removal when Initialize never ran or resolved no event.
        mRedirectedEventInfo?.RemoveEventHandler(mRedirectedObject, mEventHandler);
    }

    public void Initialize(RedirectedEventModel redirectedEventModel, object redirectedObject)
    {
        mRedirectedEventModel = redirectedEventModel
                                    ?? throw new ArgumentNullException(nameof(redirectedEventModel));

        mRedirectedObject = redirectedObject
                                ?? throw new ArgumentNullException(nameof(redirectedObject));

        mMemberResolver.ResolveRedirectedEvent(redirectedEventModel, out mRedirectedEventInfo);
        // When the event is unresolved, nothing is attached and the listener stays inert.
        if (mRedirectedEventInfo == null)
        {
            return;
        }

        var handlerType = EventInfoHelper.GetEventHandlerType(mRedirectedEventInfo);
        // EventReceived is private, so NonPublic is needed for reflection to find it.
        // CreateDelegate then binds it to the event's own handler type.
        var methodInfo = GetType().GetMethod(nameof(EventReceived), BindingFlags.Instance | BindingFlags.NonPublic);
        mEventHandler = Delegate.CreateDelegate(handlerType, this, methodInfo!);

        mRedirectedEventInfo.AddEventHandler(mRedirectedObject, mEventHandler);
    }

    private void EventReceived(object? sender, EventArgs? args)
    {
        // The owner id and member name are passed as strings, and the original args go through
        // unchanged.
        mScopedEventService.OnEventFired(
            $"{mRedirectedEventModel.OwnerId}",
            $"{mRedirectedEventModel.RedirectedMemberName}",
            args);
    }
}
