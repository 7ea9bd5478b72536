/*
 * Forwards any reflected event to an IAdapterEventHandler under a fixed name. The constructor
 * builds one delegate of the event's own handler type that calls HandleEvent. SubscribeToEvent and
 * UnsubscribeFromEvent attach and detach that same instance on a target object. Each raised event
 * is wrapped in TargetEventOccurredEventArgs, with the sender as its target.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Events;

public class EventServiceEventProxy
{
	private readonly IAdapterEventHandler mEventHandler;

	private readonly EventInfo mEventInfo;

	private readonly string mEventName;

	private readonly Delegate mEventHandlerDelegate;

	public EventServiceEventProxy(IAdapterEventHandler eventHandler, EventInfo eventInfo, string eventName)
	{
		mEventHandler = eventHandler;
		mEventName = eventName;
		mEventInfo = eventInfo;
		// The delegate is built once so that removal uses the exact instance that was added.
		mEventHandlerDelegate = CreateCustomEventHandler(eventInfo);
	}

	public void SubscribeToEvent(object target)
	{
		mEventInfo.AddEventHandler(target, mEventHandlerDelegate);
	}

	public void UnsubscribeFromEvent(object target)
	{
		mEventInfo.RemoveEventHandler(target, mEventHandlerDelegate);
	}

	private Delegate CreateCustomEventHandler(EventInfo eventInfo)
	{
		EventHandler target = HandleEvent;
		MethodInfo method = target.Method;
		Type eventHandlerType = eventInfo.EventHandlerType;
		// CreateDelegate throws unless the handler type takes an object and an EventArgs-derived
		// argument, which parameter contravariance lets HandleEvent satisfy.
		return Delegate.CreateDelegate(eventHandlerType, this, method);
	}

	private void HandleEvent(object sender, EventArgs args)
	{
		// The cast throws InvalidCastException if the event's sender is not an ITarget.
		ITarget eventSource = (ITarget)sender;
		TargetEventOccurredEventArgs eventArgs = new TargetEventOccurredEventArgs(mEventName, args, eventSource);
		mEventHandler.HandleEventProxyEvent(eventArgs);
	}

	[DebuggerStepThrough]
	public override string ToString()
	{
		return "EventServiceEventProxy : " + mEventName;
	}
}
