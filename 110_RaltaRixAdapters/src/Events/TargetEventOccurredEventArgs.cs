/*
 * Immutable record of one event raised by a target: its configured name, its original arguments,
 * its source target and the local time the record was created.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Events;

public class TargetEventOccurredEventArgs : EventArgs
{
	private readonly string mEventName;

	private readonly EventArgs mEventArguments;

	private readonly ITarget mTarget;

	private readonly DateTime mTimeStamp;

	public string EventName
	{
		[DebuggerStepThrough]
		get
		{
			return mEventName;
		}
	}

	public EventArgs EventArguments
	{
		[DebuggerStepThrough]
		get
		{
			return mEventArguments;
		}
	}

	public ITarget Target
	{
		[DebuggerStepThrough]
		get
		{
			return mTarget;
		}
	}

	public DateTime TimeStamp
	{
		[DebuggerStepThrough]
		get
		{
			return mTimeStamp;
		}
	}

	public TargetEventOccurredEventArgs(string eventName, EventArgs eventArguments, ITarget target)
	{
		// DateTime.Now is read here, so when EventServiceEventProxy builds the record inside its
		// handler, it stamps the local time the event was handled.
		mTimeStamp = DateTime.Now;
		mEventName = eventName;
		mEventArguments = eventArguments;
		mTarget = target;
	}
}
