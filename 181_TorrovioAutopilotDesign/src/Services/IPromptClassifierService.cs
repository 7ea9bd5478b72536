using System.Collections.Generic;
using System.Threading;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Identifies files to be used with a Computer Use Agent.
/// </summary>
public interface IPromptClassifierService
{
    /// <summary>
    /// Invokes a prompt twice: first to classify (e.g. pick files from a directory), then to
    /// confirm against named-but-not-loaded paths, and validates the final file list.
    /// </summary>
    /// <param name="classifierPromptKey">System prompt key for the first (classifier) step.</param>
    /// <param name="targetPromptKey">User prompt key for the first (classifier) step.</param>
    /// <param name="placeholders">Prompt placeholders supplied to the classifier prompt.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Validated list of candidate file paths.</returns>
    IEnumerable<string> GetClassifierFiles(
        string classifierPromptKey,
        string targetPromptKey,
        System.Collections.Generic.Dictionary<string, string> placeholders,
        CancellationToken cancellationToken);
}
