namespace RaltaRix.Adapters.Windows
{
	public interface IUniversalWebAdapter
	{
		// The thought here is that the Chrome adapter will check to see if there is a Universal script host
        // connected.  If so, it needs to inhibit certain IE-specific functionality that we would already have 
        // provided in the Edge Adapter thus causing a conflict.  
        bool IsMessagingHostConnected { get; }

		// This is used to inhibit error reporting / managing while dialogs are still up.
		bool IsMonitoringForDialogs { get; }

		// If the message originated in the Universal host and it's successfully handled the
		// targeting, then we go ahead and notify the current Edge Adapter via it's public API that 
		// a Universal document has been created.
		void NotifyDocumentCreated(IHtmlDocumentTarget documentTarget);

		/// <summary>
		/// Gives the action name together with the target it happened on.
		/// </summary>
		void NotifyRecordableActionOccurred(string eventName, ITarget target);

		void NotifyCompellingEvent(string message);
	}
}
