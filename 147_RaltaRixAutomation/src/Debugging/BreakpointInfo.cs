/*
 * Describes a breakpoint on one link between two blocks of an automation process, holding the ids
 * and names of both ends for display. Identity rests only on AutomationId and LinkPartId, so two
 * instances for the same link compare equal and hash alike even when Enabled, IsExecutionLink or
 * the names differ, letting a set or dictionary hold one entry per link.
 */
using System.Diagnostics;

namespace RaltaRix.Automation.Debugging
{
    [DebuggerDisplay("{AutomationId,nq} - from {FromBlockId} to {ToBlockId}")]
    public class BreakpointInfo
    {
        /// <summary>
        /// The id of the Automation process with the breakpoint.
        /// </summary>
        public RaltaRix.Design.ComponentIdentity AutomationId { get; set; }
        /// <summary>
        /// The id of the link
        /// </summary>
        public int LinkPartId { get; set; }

        /// <summary>
        /// A flag indicating whether the link is a execution (non-data) link.
        /// </summary>
        public bool IsExecutionLink { get; set; }

        /// <summary>
        /// Whether or not the breakpoint is set
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The id for the destination block for the link
        /// </summary>
        public RaltaRix.Design.ComponentIdentity ToBlockId { get; set; }
        /// <summary>
        /// The id for the source block from the link.
        /// </summary>
        public RaltaRix.Design.ComponentIdentity FromBlockId { get; set; }
        public RaltaRix.Design.ComponentIdentity FromComponentId { get; set; }
        public RaltaRix.Design.ComponentIdentity ToComponentId { get; set; }
        public string FromBlockName { get; set; }
        public string ToBlockName { get; set; }
        public string FromComponentName { get; set; }
        public string ToComponentName { get; set; }

        /// <summary>
        /// Joins block and component names with a space; a null name concatenates as empty, so a
        /// block "Start" with no component name gives "Start ".
        /// </summary>
        public string FromDescription
        {
            get
            {
                return
                        FromBlockName + " " + FromComponentName;
            }
        }

        public string ToDescription
        {
            get
            {
                return
                        ToBlockName + " " + ToComponentName;
            }
        }


        /// <summary>
        /// XORs the same two fields that Equals compares, so equal breakpoints always share a hash
        /// code.
        /// </summary>
        public override int GetHashCode()
        {
            return this.AutomationId.GetHashCode()
                ^ this.LinkPartId.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // A null argument fails this type test and returns false.
            if (!(obj is BreakpointInfo))
            {
                return false;
            }
            var t = (BreakpointInfo)obj;

            if (t.AutomationId != this.AutomationId)
            {
                return false;
            }

            if (t.LinkPartId != this.LinkPartId)
            {
                return false;
            }

            // Reached only when both the automation id and the link part id match.
            return true;
        }


    }


}
