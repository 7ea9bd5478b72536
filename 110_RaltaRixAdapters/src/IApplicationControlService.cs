/*
 * Contract for a service that works on applications by name: Created, Activated, Deactivated and
 * Focused events with matching Raise methods, plus commands to focus, maximize, restore, minimize,
 * show or hide one.
 */
using System;

namespace RaltaRix.Adapters
{
	public interface IApplicationControlService
	{
		event ApplicationControlHandler Created;
		event ApplicationControlHandler Activated;
		event ApplicationControlHandler Deactivated;
		event ApplicationControlHandler Focused;

		void RaiseActivated(String applicationName);

		void RaiseFocused(String applicationName);

		void RaiseDeactivated(String applicationName);

		void RaiseCreated(String applicationName);

		void Focus(String applicationName);
		void Maximize(String applicationName);
		void Restore(String applicationName);
		void Minimize(String applicationName);
		void Show(String applicationName);
		void Hide(String applicationName);
	}
}
