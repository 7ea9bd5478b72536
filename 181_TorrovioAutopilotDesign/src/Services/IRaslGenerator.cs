using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Design.Models;
using Torrovio.RASL.Design.Recording.Models;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for RaslGeneratorService to enable dependency injection
/// </summary>
public interface IRaslGenerator
{
    /// <summary>
    /// Generates RASL from automation steps and context
    /// </summary>
    /// <param name="steps">Automation steps to convert to RASL</param>
    /// <param name="stepReasoning">Reasoning behind the step generation</param>
    /// <param name="classifierFiles">Classifier file names</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Compute Use response with RASL and reasoning</returns>
    ComputerUseResponse GenerateRasl(IEnumerable<BaseAutomationStep> steps, string stepReasoning, IEnumerable<string> classifierFiles, CancellationToken cancellationToken);

    /// <summary>
    /// Generates RASL from automation steps and context with additional enterprise parameters
    /// </summary>
    /// <param name="steps">Automation steps to convert to RASL</param>
    /// <param name="stepReasoning">Reasoning behind the step generation</param>
    /// <param name="classifierFiles">Classifier file names</param>
    /// <param name="durableMemory">Optional durable memory to include in the final prompt</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="includes">Collection of include paths</param>
    /// <param name="componentTask">Optional component task detailing the automation operation (retrieved from API if not provided)</param>
    /// <returns>Compute Use response with RASL and reasoning</returns>
    ComputerUseResponse GenerateRasl(IEnumerable<BaseAutomationStep> steps, string stepReasoning, IEnumerable<string> classifierFiles, string durableMemory, CancellationToken cancellationToken, IEnumerable<string> includes, ComponentTask? componentTask = null);

    /// <summary>
    /// Generates orchestration RASL that calls other automations
    /// </summary>
    /// <param name="automationIds">Collection of automation component identities to call</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="containerId">The component identity of the container to be created</param>
    /// <returns>Compute Use response with orchestration RASL and reasoning</returns>
    ComputerUseResponse GenerateOrchestrationRasl(IEnumerable<ComponentIdentity> automationIds, CancellationToken cancellationToken, out ComponentIdentity containerId);

    /// <summary>
    /// Generates orchestration RASL that invokes other automations based on the supplied recording (either from live run or playback).
    /// </summary>
    /// <param name="recording">The recording, containing all orchestrated steps</param>
    /// <returns>Compute Use response with orchestration RASL and reasoning</returns>
    ComputerUseResponse GenerateOrchestrationRasl(Torrovio.RASL.Design.Recording.Models.Recording recording);

    /// <summary>
    /// Updates existing RASL based on new description and details
    /// </summary>
    /// <param name="applicationIds">Collection of application identities that need to be interrogated</param>
    /// <param name="originalRasl">The original RASL that serves as the current RASL</param>
    /// <param name="originalDescription">The original description that generated the RASL</param>
    /// <param name="newDescription">The new description to base the update on</param>
    /// <param name="newDetails">New details captured from the interrogation</param>
    /// <returns>Update RASL response with updated RASL and reasoning</returns>
    UpdateRaslResponse UpdateRasl(IEnumerable<ComponentIdentity> applicationIds, string originalRasl, string originalDescription, string newDescription, string newDetails);

    /// <summary>
    /// Updates existing automation RASL based on Visual Studio context (selected blocks and references)
    /// </summary>
    /// <param name="applicationIds">Collection of application identities referenced by the automation</param>
    /// <param name="currentRasl">The complete current RASL of the automation</param>
    /// <param name="selectedBlockRasl">The RASL of the selected/highlighted blocks</param>
    /// <param name="userRequest">The user's request for modifications</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Update automation response with modified RASL and reasoning</returns>
    UpdateAutomationResponse UpdateRaslFromContext(IEnumerable<ComponentIdentity> applicationIds, string? currentRasl, string selectedBlockRasl, string userRequest, CancellationToken cancellationToken);

    /// <summary>
    /// Combines two RASL strings into a single orchestration automation
    /// </summary>
    /// <param name="firstRasl">The first RASL to combine (will be executed first)</param>
    /// <param name="secondRasl">The second RASL to combine (will be executed second)</param>
    /// <returns>RaslResponse containing the combined RASL and any notes from the LLM</returns>
    RaslResponse CombineRasl(string firstRasl, string secondRasl);
}
