/*
 * Wraps an automation result in the envelope the messaging service expects when results are posted
 * over REST. SerializeMessage puts the result under message.message and the response id under
 * message.filter.criteria.responseId, next to the filter's fixed matcher, and returns compact
 * JSON.
 */
using Newtonsoft.Json;
using System;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Wrapper class of AutomationResult sent to server
    /// </summary>
    public class AutomationResultMessage
    {
        private const string RESPONSE_ID = "responseId";

        /// <summary>
        /// Serializes message object through newtonsoft.json
        /// </summary>
        public static string SerializeMessage(string responseId, object message)
        {
            // Only the wrapped result is checked; a null responseId is still added to the criteria
            // and serializes as a JSON null.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var automationResultMessage = new AutomationResultMessage();
            // A new wrapper is built on every call, so the criteria dictionary holds only this one
            // key.
            automationResultMessage.Message.Filter.Criteria.Add(RESPONSE_ID, responseId);
            automationResultMessage.Message.Message = message;
            return JsonConvert.SerializeObject(automationResultMessage, Formatting.None);
        }

        /// <summary>
        /// Wrapper message
        /// </summary>
        [JsonProperty("message")]
        public MessageContent Message { get; set; } = new MessageContent();

        /// <summary>
        /// Wrapper message content
        /// </summary>
        public class MessageContent
        {
            /// <summary>
            /// Wrapped message object
            /// </summary>
            [JsonProperty("message")]
            public object Message { get; set; }

            /// <summary>
            /// Addtional message filter criteria
            /// </summary>
            [JsonProperty("filter")]
            public MessageFilter Filter { get; set; } = new MessageFilter();
        }
    }
}
