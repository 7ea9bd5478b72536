/*
 * Pairs an automation name and an assignment ID with input values held in a dictionary that is
 * created at construction and never replaced.
 */
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    public class WorkItem
    {
        public string AutomationName { get; set; }
        public string AssignmentId { get; set; }

        public Dictionary<string, object> InputValues
        {
            get { return mInputValues; }
        }
        private readonly Dictionary<string, object> mInputValues = new Dictionary<string, object>();
    }
}
