/*
 * Draws a connection from one block's OutPort to another's InPort and orders such connections by
 * their link descriptions. Compare puts well-known outcome names ahead of all other names using a
 * fixed ranking table: decisions, loop events, parallel completion, errors and dialog results. It
 * adds special cases for while loops and parallel processes, and falls back to case-insensitive
 * text order when neither name is ranked. IsShort reads the live link collections of the source
 * and target shapes, so its answer changes as links are added or removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RaltaRix.Controls.Threading;
using Torrovio.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using static Torrovio.ProjectOverview.ProjectOverviewConsts;

namespace Torrovio.ProjectOverview.Models
{
    /// <summary>
    /// Class that represents a link in the diagram.
    /// Unlike <see cref="LinkModel"/>, this represents a direct link between blocks.
    /// </summary>
    /// <seealso cref="Telerik.Windows.Controls.RadDiagramConnection" />
    [DebuggerDisplay("{LinkOverviewModel}")]
    public class OverviewLink : RadDiagramConnection, IComparable, IComparable<OverviewLink>
    {
        //Rankings give importance to certain link names
        private readonly Dictionary<string, int> mDescriptionRankings = new()
        {
            //Bools
            [TRUE] = 0,
            [FALSE] = 1,

            //Loops
            [ITEM_YIELDED] = 2,
            [YIELDED] = 3,
            [DO] = 4,
            [WHILE] = 5,
            [BREAK] = 6,
            [COMPLETED] = 7,

            [ParallelProcess.COMPLETED_EVENT_NAME] = 8,

            //ERROR
            [NONE] = 9,

            //MessageBoxCommand
            [OK] = 10,
            [CANCEL] = 11,
            [ABORT] = 12,
            [RETRY] = 13,
            [IGNORE] = 14,
            [YES] = 15,
            [NO] = 16,
            [TRY_AGAIN] = 17,
            [CONTINUE] = 18
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewLink"/> class.
        /// </summary>
        public OverviewLink(OverviewBlock source, OverviewBlock target, LinkOverviewModel linkOverviewModel)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (target is null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            //Connect source and target
            this.Source = source;
            // The link always leaves the source's OutPort and enters the target's InPort, matched
            // by connector name; linkOverviewModel is not checked and may be null, which Compare
            // treats as equal to everything.
            SourceConnectorPosition = source.OutPort.Name;
            Target = target;
            TargetConnectorPosition = target.InPort.Name;

            //Backend
            this.LinkOverviewModel = linkOverviewModel;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow extra route points.
        /// </summary>
        public bool AllowExtraRoutePoints { get; set; } = true;

        /// <summary>
        /// Gets or sets the LinkOverviewModel that is backing this instance.
        /// </summary>
        public LinkOverviewModel LinkOverviewModel { get; set; }

        /// <summary>
        /// Gets a value indicating whether this link is short, e.g., there is no other link between these blocks and no link has a description.
        /// </summary>
        public bool IsShort
        {
            get
            {
                // A second outgoing link from the source makes this link not short, whatever the
                // descriptions say.
                if (this.Source.OutgoingLinks.Count() > 1)
                {
                    return false;
                }

                foreach (IConnection incomingLink in Target.IncomingLinks)
                {
                    // Only OverviewLink connections with a non-blank description count, and they
                    // may be any incoming link of the target, including this one.
                    if (incomingLink is OverviewLink m && !string.IsNullOrWhiteSpace(m.LinkOverviewModel?.Description))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <inheritdoc/>
        public int CompareTo(object obj) => Compare(obj as OverviewLink);

        /// <inheritdoc/>
        public int CompareTo(OverviewLink other) => Compare(other);

        protected virtual int Compare(OverviewLink other)
        {
            // A missing other link or a missing model on either side compares as equal, so such
            // links get no defined place in a sort.
            if (other is null || this.LinkOverviewModel is null || other.LinkOverviewModel is null)
            {
                return 0;
            }

            string description = this.LinkOverviewModel.Description;
            string otherDescription = other.LinkOverviewModel.Description;

            // A blank description on either side also yields equality, even when the other
            // description is ranked.
            if (string.IsNullOrWhiteSpace(description) || string.IsNullOrWhiteSpace(otherDescription))
            {
                return 0;
            }

            //Neither link names are an important link name, default to string comparison
            if (!mDescriptionRankings.ContainsKey(description) && !mDescriptionRankings.ContainsKey(otherDescription))
            {
                // Example: "alpha" against "Beta" gives a negative result because case is ignored.
                return string.Compare(description, otherDescription, StringComparison.OrdinalIgnoreCase);
            }

            //Edge cases
            if (this.LinkOverviewModel.FromOperation != null)
            {
                // Only this link's source operation is checked. For a WhileLoop source, Evaluate
                // sorts before Iteration, which reverses their table ranks of 5 and 4.
                if (this.LinkOverviewModel.FromOperation.InstanceType == typeof(WhileLoop))
                {
                    if (description == WHILE && otherDescription == DO)
                    {
                        return -1;
                    }

                    if (description == DO && otherDescription == WHILE)
                    {
                        return 1;
                    }
                }

                // For a ParallelProcess source, the completed event sorts after any other
                // description, whether or not that description is ranked.
                if (this.LinkOverviewModel.FromOperation.InstanceType == typeof(ParallelProcess))
                {
                    if (otherDescription == ParallelProcess.COMPLETED_EVENT_NAME)
                    {
                        return -1;
                    }

                    if (description == ParallelProcess.COMPLETED_EVENT_NAME)
                    {
                        return 1;
                    }
                }
            }

            //Important link names will be at the top
            if (mDescriptionRankings.ContainsKey(description) &&
                !mDescriptionRankings.ContainsKey(otherDescription))
            {
                // A ranked description sorts before any unranked one; for example, True against
                // "Next" returns -1.
                return -1;
            }

            if (!mDescriptionRankings.ContainsKey(description) &&
                mDescriptionRankings.ContainsKey(otherDescription))
            {
                return 1;
            }

            //Compare rankings of both to see whose ranking has priority

            if (mDescriptionRankings[description] < mDescriptionRankings[otherDescription])
            {
                // Both descriptions are ranked here, so the lower table value wins: False (1)
                // against Cancel (11) returns -1.
                return -1;
            }

            if (mDescriptionRankings[description] > mDescriptionRankings[otherDescription])
            {
                return 1;
            }

            // Reached only when both descriptions carry the same rank.
            return 0;
        }
    }
}
