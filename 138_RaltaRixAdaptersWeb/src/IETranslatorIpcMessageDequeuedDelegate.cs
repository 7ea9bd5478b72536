// The event type of InternetExplorerServerIpcMessageQueue, as InternetExplorerServer handles it.
namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Called for each translator message the server's IPC queue takes off, on the queue's worker.
	/// </summary>
	internal delegate void IETranslatorIpcMessageDequeuedDelegate(InternetExplorerTranslatorEvents.TranslatorEvents eventId, IETranslatorIpcMessage message);
}
