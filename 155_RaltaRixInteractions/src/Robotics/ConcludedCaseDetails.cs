/*
 * Plain holder for the time a case concluded and its completion status.
 */
using System;

namespace RaltaRix.Interactions.Robotics
{
    public class ConcludedCaseDetails
    {
        public DateTime CaseConcludedTime { get; set; }
        public CompletionStatus ConcludedCaseStatus { get; set; }
    }
}
