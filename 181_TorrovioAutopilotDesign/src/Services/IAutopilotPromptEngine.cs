/*
 * Runs a prompt described by PromptData and returns either a typed result T or the raw string,
 * with overloads that add a CancellationToken, execution options, or both.
 */
using System.Text.Json;
using System.Threading;

using Torrovio.AI.Design;
using Torrovio.AI.Design.Models;
using Torrovio.AI;
using Torrovio.AI.Models;

namespace Torrovio.Autopilot.Design.Services;

public interface IAutopilotPromptEngine
{
    /// <summary>
    /// T appears only in the return type, so the compiler cannot infer it and callers must state
    /// it, for example ExecutePrompt&lt;ComponentTasksResponse&gt;(promptData).
    /// </summary>
    T ExecutePrompt<T>(PromptData promptData);
    T ExecutePrompt<T>(PromptData promptData, PromptExecutionOptions options);
    T ExecutePrompt<T>(PromptData promptData, CancellationToken cancellationToken);
    T ExecutePrompt<T>(PromptData promptData, CancellationToken cancellationToken, PromptExecutionOptions options);
    string ExecutePrompt(PromptData promptData);
    string ExecutePrompt(PromptData promptData, CancellationToken cancellationToken);
    string ExecutePrompt(PromptData promptData, CancellationToken cancellationToken, PromptExecutionOptions options);
}
