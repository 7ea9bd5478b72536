/*
 * Request body for registering a robot. CaseTypeId and Content serialize under "caseTypeID" and
 * "content". The robot name, queue and password properties are views over fixed keys in Content,
 * so they appear in the JSON only inside that dictionary.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    public class RegisterRobotRequest
    {
        const string ROBOT_FIELD_NAME = "VMName";
        const string QUEUE_FIELD_NAME = "WorkGroup";
        const string PASSWORD_FIELD_NAME = "Password";

        /// <summary>
        /// Content has only a getter that returns this one dictionary, so values are added through
        /// it or through the typed properties.
        /// </summary>
        private readonly Dictionary<string, string> mContent = new Dictionary<string, string>();

        [JsonProperty("caseTypeID")]
        public string CaseTypeId { get; set; }

        [JsonProperty("content")]
        public Dictionary<string, string> Content
        {
            get
            {
                return mContent;
            }
        }

        [JsonIgnore]
        public string RobotName
        {
            get
            {
                // Reading a value that was never set throws KeyNotFoundException, because the
                // dictionary indexer is used. Setting a value overwrites any earlier one.
                return mContent[ROBOT_FIELD_NAME];
            }
            set
            {
                mContent[ROBOT_FIELD_NAME] = value;
            }
        }

        [JsonIgnore]
        public string QueueName
        {
            get
            {
                return mContent[QUEUE_FIELD_NAME];
            }
            set
            {
                mContent[QUEUE_FIELD_NAME] = value;
            }
        }

        [JsonIgnore]
        public string RobotPassword
        {
            get
            {
                return mContent[PASSWORD_FIELD_NAME];
            }
            set
            {
                mContent[PASSWORD_FIELD_NAME] = value;
            }
        }
    }
}
