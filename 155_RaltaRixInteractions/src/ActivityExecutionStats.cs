/*
 * Builds a profiling record for one finished activity from its name, start time, measured duration
 * and stat type. Total and exclusive time are both set to that one duration, and the executing
 * object id comes from passing the name to To64BitHash.
 */
using System;
using RaltaRix.Automation.Profiling;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Interactions
{
    public class ActivityExecutionStats : ExecutionStats
    {
        private StatTypes mStatType;

        public override StatTypes StatType
        {
            get
            {
                return mStatType;
            }
        }

        public ActivityExecutionStats(string activityName, DateTime startTime, int executionTime, StatTypes type) : base(activityName)
        {
            if (String.IsNullOrEmpty(activityName))
            {
                throw new ArgumentNullException("activityName");
            }

            this.ExecutingObjectId = activityName.To64BitHash();
            this.mTotalExecutionTime = executionTime;
            this.mExclusiveExecutionTime = executionTime;
            this.mStatType = type;
            this.StartTime = startTime;
        }
    }
}
