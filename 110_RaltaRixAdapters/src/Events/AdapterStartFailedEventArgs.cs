/*
 * Carries the reason text and error category reported when an adapter fails to start; both are set
 * only in the constructor.
 */
using RaltaRix.Adapters;
using System;

namespace RaltaRix.Adapters.Events;

public class AdapterStartFailedEventArgs : EventArgs
{
	public string Reason { get; private set; }

	public AdapterStartErrorType ErrorType { get; private set; }

	public AdapterStartFailedEventArgs(string reason, AdapterStartErrorType errorType)
	{
		Reason = reason;
		ErrorType = errorType;
	}
}
