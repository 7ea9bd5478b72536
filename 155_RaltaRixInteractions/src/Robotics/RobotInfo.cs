/*
 * Holds a robot's profile and run state. The server's profile strings are parsed into numeric
 * intervals and thresholds, and each parsed value, or a note that the default was used instead, is
 * also recorded as display text in RobotProfileProperties. Volatile flags let threads share the
 * registration, stopping, waiting and automation state. The content constructor chains to the
 * name-only one, so IsRegistered starts true on every instance.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    public class RobotInfo
    {
        public string RobotName { get; }
        /// <summary>
        /// Held in milliseconds: the profile gives seconds, so "45" becomes 45000, and text that is
        /// not an int becomes 30000.
        /// </summary>
        public int WorkPollingInterval { get; private set; }        //Converted to Milliseconds
        public string UpdateTime { get; private set; }      
        /// <summary>
        /// Uses the same conversion as WorkPollingInterval: seconds times 1000, with a default of
        /// 30000 ms.
        /// </summary>
        public int HeartbeatInterval { get; private set; }          //Converted in Milliseconds 
        public int FailedAutomationsThresholdValue { get; private set; }
        /// <summary>
        /// Kept in minutes as given; filled from the profile's RuntimeEvaluationTimeInterval field,
        /// with a default of 60.
        /// </summary>
        public int RuntimeEvaluationIntervalMin { get; private set; }        //In minutes
        public int ConsecutiveFailuresThresholdValue { get; private set; }
        public string ApplicationName { get; private set; }
        public int RobotNotReadyThreshold { get; private set; }
        public bool IsRobotAuditingEnabled { get; private set; }

        /// <summary>
        /// Display text for each profile value, keyed by name. Dictionary.Add throws on a repeated
        /// key, so each key can be added only once per instance.
        /// </summary>
        public Dictionary<string, string> RobotProfileProperties { get; private set; } = new Dictionary<string, string>();
        public string PackageId { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add concluded cases without creating one; the
        /// setter can still replace it.
        /// </summary>
        public List<ConcludedCaseDetails> ConcludedCases { get; set; } = new List<ConcludedCaseDetails>();
        public string ConfigurationId { get; set; }
        public string PackageVersion { get; set; } 
        /// <summary>
        /// Volatile, so a write from one thread is seen by reads on other threads without a lock.
        /// </summary>
        private volatile bool mIsRegistered;
        public bool IsRegistered
        {
            get { return mIsRegistered; }
            set { mIsRegistered = value; }
        }

        private volatile bool mIsStopping;
        public bool IsStopping
        {
            get { return mIsStopping; }
            set { mIsStopping = value; }
        }

        private volatile bool mIsWaitingForWork;
        public bool IsWaitingForWork
        {
            get { return mIsWaitingForWork; }
            set { mIsWaitingForWork = value; }
        }
 
        private volatile bool mAutomationStatus;
        public bool AutomationStatus
        {
            get { return mAutomationStatus; }
            set { mAutomationStatus = value; }
        }
        
        public int CurrentConsecutiveFailures { get; set; }

        /// <summary>
        /// Sets only the name and marks the robot registered; intervals and thresholds keep their
        /// int default of zero.
        /// </summary>
        public RobotInfo(string robotName)
        {
            this.RobotName = robotName;
            this.IsRegistered = true;
        }

        /// <summary>
        /// Runs the name-only constructor first, then fills the profile. Each call below adds its
        /// own dictionary key, so calling any one of them twice would throw on the duplicate key.
        /// </summary>
        public RobotInfo(RobotContent content, string robotName) : this(robotName)
        {           
            // Stored as given, even when null, since the dictionary accepts null values.
            this.RobotProfileProperties.Add("UserIdentifier", content.UserIdentifier);
            this.RobotProfileProperties.Add("WorkGroup", content.WorkGroup);

            AssignRobotProfilePayloadValue(content, "WorkPollingInterval");
            AssignRobotProfilePayloadValue(content, "HeartbeatInterval");
            AssignRobotProfilePayloadValue(content, "FailedAutomationsThresholdValue");
            AssignRobotProfilePayloadValue(content, "RuntimeEvaluationTimeInterval");
            AssignRobotProfilePayloadValue(content, "ConsecutiveFailuresThresholdValue");
            AssignRobotProfilePayloadValue(content, "RobotNotReadyThreshold");
            AssignRobotProfilePayloadValue(content, "IsRobotAuditingEnabled");

            ApplicationName = content.ApplicationName;
            this.RobotProfileProperties.Add("ApplicationName", ApplicationName);

            // LoadTime is kept as the raw string, without parsing.
            UpdateTime = content.LoadTime;
            this.RobotProfileProperties.Add("UpdateTime", UpdateTime);
        }

        /// <summary>
        /// Parses one named profile field into its property and records display text for it; a name
        /// with no matching case changes nothing. Text that TryParse rejects, such as null,
        /// non-numeric text or a number outside the int range, gets that case's default.
        /// </summary>
        private void AssignRobotProfilePayloadValue(RobotContent content, string property)
        {
            switch (property)
            {
                case "WorkPollingInterval":
                    if(!int.TryParse(content.WorkPollingInterval, out int intValue))
                    {
                        // Default of 30 seconds, stored as 30 * 1000 = 30000 ms.
                        WorkPollingInterval = 30 * 1000;
                        this.RobotProfileProperties.Add("WorkPollingInterval", "Invalid (Default Value : 30)");
                    }          
                    else
                    {
                        // For example, "20" gives 20000 ms and the display text '20' seconds.
                        WorkPollingInterval = intValue * 1000;
                        this.RobotProfileProperties.Add("WorkPollingInterval", "'" + intValue.ToString() + "' seconds");
                    }

                    break;
                case "HeartbeatInterval":
                    if (!int.TryParse(content.HeartbeatInterval, out intValue))
                    { 
                        HeartbeatInterval = 30 * 1000;
                        this.RobotProfileProperties.Add("HeartbeatInterval", "Invalid (Default Value : 30 seconds) ");
                    }         
                    else
                    {
                        HeartbeatInterval = intValue * 1000;                       
                        this.RobotProfileProperties.Add("HeartbeatInterval", "'" + intValue.ToString() + "' seconds");
                    }

                    break;
                case "FailedAutomationsThresholdValue":
                    if (!int.TryParse(content.FailedAutomationsThresholdValue, out intValue))
                    {
                        // Thresholds are counts, so no unit conversion is applied; the default is
                        // 30.
                        FailedAutomationsThresholdValue = 30;
                        this.RobotProfileProperties.Add("FailedAutomationsThresholdValue", "Invalid (Default Value : 30)");
                    }
         
                    else
                    {
                        FailedAutomationsThresholdValue = intValue;
                       this.RobotProfileProperties.Add("FailedAutomationsThresholdValue", FailedAutomationsThresholdValue.ToString());
                    }               

                    break;
                case "RuntimeEvaluationTimeInterval":
                    if (!int.TryParse(content.RuntimeEvaluationTimeInterval, out intValue))
                    {
                        RuntimeEvaluationIntervalMin = 60;
                        // The display key is RuntimeEvaluationIntervalMin, not the
                        // RuntimeEvaluationTimeInterval name that selects this case.
                        this.RobotProfileProperties.Add("RuntimeEvaluationIntervalMin", "Invalid (Default Value : 60)");
                    }
         
                    else
                    {  
                        RuntimeEvaluationIntervalMin = intValue;
                        this.RobotProfileProperties.Add("RuntimeEvaluationIntervalMin", "'" + intValue.ToString() + "' minutes");
                    }
           

                    break;
                case "ConsecutiveFailuresThresholdValue":
                    if (!int.TryParse(content.ConsecutiveFailuresThresholdValue, out intValue))
                    {
                        // Default of 5 consecutive failures.
                        ConsecutiveFailuresThresholdValue = 5;
                        this.RobotProfileProperties.Add("ConsecutiveFailuresThresholdValue", "Invalid (Default Value : 5)");
                    }                      
                    else
                    {
                        ConsecutiveFailuresThresholdValue = intValue;
                        this.RobotProfileProperties.Add("ConsecutiveFailuresThresholdValue", ConsecutiveFailuresThresholdValue.ToString());
                    }

                    break;
                case "RobotNotReadyThreshold":
                    if (!int.TryParse(content.RobotNotReadyThreshold, out intValue))
                    {
                        RobotNotReadyThreshold = 30;
                        this.RobotProfileProperties.Add("RobotNotReadyThreshold", "Invalid (Default Value : 30)");
                    }

                    else
                    {
                        RobotNotReadyThreshold = intValue;
                        // Shown in minutes, and the stored int is not converted.
                        this.RobotProfileProperties.Add("RobotNotReadyThreshold", "'" + RobotNotReadyThreshold.ToString() + "' minutes");
                    }

                    break;
                case "IsRobotAuditingEnabled":
                    // Boolean.TryParse accepts "true" or "false" in any letter case; anything else
                    // leaves auditing off.
                    if (!Boolean.TryParse(content.IsRobotAuditingEnabled, out bool boolValue))
                    {
                        IsRobotAuditingEnabled = false;
                        this.RobotProfileProperties.Add("IsRobotAuditingEnabled", "Invalid (Default Value : false)");
                    }

                    else
                    {
                        IsRobotAuditingEnabled = boolValue;
                        this.RobotProfileProperties.Add("IsRobotAuditingEnabled", IsRobotAuditingEnabled.ToString());
                    }
                    break;
            }
        }
    }
}
