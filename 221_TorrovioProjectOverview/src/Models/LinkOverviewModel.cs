/*
 * Describes one link between two operations in the overview: its link type, its source and target
 * operations, and a text description.
 */
using System.Diagnostics;

namespace Torrovio.ProjectOverview.Models
{
    [DebuggerDisplay("{FromOperation} to {ToOperation}")]
    public class LinkOverviewModel
    {
        private string mDecisionValue;

        public string Description { get; set; }

        public LinkType LinkType { get; set; }

        public OperationModel FromOperation { get; set; }

        public OperationModel ToOperation { get; set; }

        /// <summary>
        /// Setting DecisionValue also overwrites Description with the same text, so whichever of
        /// the two is assigned last wins.
        /// </summary>
        public string DecisionValue
        {
            get => this.mDecisionValue;
            set
            {
                this.mDecisionValue = value;
                this.Description = value;
            }
        }
    }
}
