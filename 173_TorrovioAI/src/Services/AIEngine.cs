/*
 * Adds to the base AI engine a step that pulls the "responseData" field out of a JSON reply. When
 * the reply is not a parsable JSON object, it logs the failure and returns null.
 */
using System;
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;

namespace Torrovio.AI.Services
{
	[Service(typeof(IAIEngine), ServiceType.Transient, SupportedContainers.All)]
	public class AIEngine : BaseAIEngine, IAIEngine
	{
		private readonly ILogger mLogger;

		public AIEngine(ILogger logger, IRobotManagerAIService robotManagerAiService, ISerializerService serializerService) : base(logger, robotManagerAiService, serializerService)
		{
			mLogger = logger;
		}

		public string ParseResponseData(string response)
		{
			// Blank or whitespace input throws instead of returning null. A null result therefore
			// only means a missing field or malformed JSON.
			if (string.IsNullOrWhiteSpace(response))
			{
				throw new ArgumentNullException(nameof(response));
			}
			try
			{
				var jsonResult = JObject.Parse(response);
				response = jsonResult.SelectToken("responseData")?.ToString();
				// A reply without responseData yields null. Otherwise only surrounding newlines
				// and spaces are trimmed, so "\n ok \n" becomes "ok".
				response = response?.Trim('\n', ' ');
				return response;
			}
			catch
			{
				mLogger.LogError<AIEngine>(RuntimeLoggerConsts.AI, "AI returned unexpected result.");
				// The raw reply goes only to the debug log, and the error entry stays short.
				mLogger.LogDebug<AIEngine>(RuntimeLoggerConsts.AI, "Result:\n" + response);
				return null;
			}
		}
	}
}
