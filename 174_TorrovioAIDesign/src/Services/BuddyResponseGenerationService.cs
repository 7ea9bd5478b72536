namespace Torrovio.AI.Design.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using global::RaltaRix.Server;
    using global::RaltaRix.Utils.Extensions;
    using Newtonsoft.Json;
    using Torrovio.AI.Design.Models;
    using Torrovio.AI.Models;
    using Torrovio.AI.Services;
    using Torrovio.RaltaRix;

    /// <summary>
    /// Answers Buddy questions from the Robot Manager server (the RMServer connection mode): the question is sent
    /// to the server's generative AI through the Buddy AI engine and its answer comes back with the question.
    /// </summary>
    [Service(typeof(IBuddyResponseGenerationService), ServiceType.Singleton, SupportedContainers.StudioCommand)]
    public class BuddyResponseGenerationService : IBuddyResponseGenerationService
    {
        private readonly IBuddyAIEngine mBuddyAIEngine;

        public BuddyResponseGenerationService(IBuddyAIEngine buddyAIEngine)
        {
            this.mBuddyAIEngine = buddyAIEngine;
        }

        public BuddyResponseDataModel GetResponseData(string question, out string error)
        {
            return this.GetResponseData(question, CancellationToken.None, out error);
        }

        public BuddyResponseDataModel GetResponseData(string question, CancellationToken cancellationToken, out string error)
        {
            if (string.IsNullOrWhiteSpace(question))
            {
                throw new ArgumentNullException(nameof(question));
            }

            var request = new Dictionary<string, string>
            {
                { "model", AutopilotModelConstants.MODEL_4O },
                { "userPrompt", question.ToBase64() }
            };

            string result = this.mBuddyAIEngine.GetCompletionResult(question, request, RobotManagerEndpointHelper.EndpointNames.GENERATIVE_AI, cancellationToken, out error);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return null;
            }

            string answer;
            try
            {
                answer = string.IsNullOrWhiteSpace(result) ? null : JsonConvert.DeserializeObject<AIResponseData>(result)?.ResponseData?.Trim();
            }
            catch (JsonException)
            {
                answer = null;
            }

            if (string.IsNullOrWhiteSpace(answer))
            {
                error = "Empty result received from AI.";
                return null;
            }

            return new BuddyResponseDataModel { Question = question, Answer = answer };
        }
    }
}
