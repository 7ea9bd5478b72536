/*
 * Pairs a dialog's DialogResult with the event names the user picked, so a caller can check
 * whether the dialog was accepted before it reads the selection.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Represents the result set from the OptimizedEventsSelector, including the DialogResult and a collection of 
    /// selected events
    /// </summary>
    public class EventsSelectionResult
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public EventsSelectionResult(DialogResult result, IEnumerable<string> selectedEvents)
        {
            // Both values are stored exactly as given; a null selection stays null, and the
            // sequence reference is kept, so later changes to a backing list show through.
            this.Result = result;
            this.SelectedEvents = selectedEvents;
        }

        /// <summary>
        /// Gets or sets the DialogResult
        /// </summary>
        public DialogResult Result { get; set; }

        /// <summary>
        /// Gets or sets the selected events
        /// </summary>
        public IEnumerable<string> SelectedEvents { get; set; }
    }
}
