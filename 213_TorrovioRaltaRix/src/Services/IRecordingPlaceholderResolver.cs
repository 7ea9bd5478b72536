/*
 * Declares resolving a recording placeholder to a new control id, returned through an out value,
 * and an event about placeholder changes.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
	public interface IRecordingPlaceholderResolver
	{
		event EventHandler<ConfirmReplacementEventArgs> RecordingPlaceholderChanged;

		bool TryResolvePlaceholder(string connectableHostId, string adapterId, string placeholderId, string controlName, out string newControlId);
	}
}
