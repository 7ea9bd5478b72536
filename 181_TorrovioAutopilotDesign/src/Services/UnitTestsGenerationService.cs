/*
 * Generates unit test cases for an automation by sending its RASL, and any existing test cases, to
 * a prompt. Both public entry points check their arguments and then share one internal path. That
 * path fetches the RASL, optionally with the line numbers of the selected blocks, then loads the
 * existing test-case JSON, then picks one of two prompt keys and runs the prompt. Failures and
 * cancellation come back as a response whose Reasoning holds a message, instead of as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using RaltaRix.Design;
using Torrovio.AI;
using Torrovio.AI.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
  [Service(typeof(IUnitTestsGenerationService))]
  public class UnitTestsGenerationService : IUnitTestsGenerationService
  {
    /// <summary>
    /// Messages placed in Reasoning when no test cases are produced.
    /// </summary>
    private const string CANCELLED_MESSAGE = "Operation was cancelled.";
    private const string RASL_RETRIEVAL_FAILED = "Failed to retrieve RASL for the automation.";
    /// <summary>
    /// Keys of the Placeholders dictionary passed with the prompt.
    /// </summary>
    private const string RASL_PLACEHOLDER = "rasl";
    private const string EXISTING_TEST_CASES_PLACEHOLDER = "existingTestCasesJson";
    private const string SELECTED_BLOCKS_PLACEHOLDER = "selectedBlocksInfo";
    private const string ERROR_GENERATING_UNIT_TESTS = "Error generating unit tests.";

    private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
    private readonly IRaslAutomationHelperService mRaslAutomationHelperService;
    private readonly IUnitTestsSerializer mUnitTestsSerializer;
    private readonly ILogger mLogger;
    /// <summary>
    /// Both CRLF and LF count as line breaks when the RASL is split into lines for block selection.
    /// </summary>
    private readonly string[] mLineSeparators = { "\r\n", "\n" };

    public UnitTestsGenerationService(
      IAutopilotPromptEngine autopilotPromptEngine,
      IRaslAutomationHelperService raslAutomationHelperService,
      IUnitTestsSerializer unitTestsSerializer,
      ILogger logger)
    {
      mAutopilotPromptEngine = autopilotPromptEngine;
      mRaslAutomationHelperService = raslAutomationHelperService;
      mUnitTestsSerializer = unitTestsSerializer;
      mLogger = logger;
    }

    /// <summary>
    /// An empty block list means the whole automation is targeted, which leads to the
    /// "GetTestCases" prompt.
    /// </summary>
    public GetTestCasesResponse GenerateUnitTests(ComponentIdentity automationId, CancellationToken cancellationToken)
    {
      if (ComponentIdentity.IsNullOrEmpty(automationId))
      {
        throw new ArgumentNullException(nameof(automationId));
      }

      return InternalGenerateUnitTests(automationId, Array.Empty<int>(), cancellationToken);
    }

    /// <summary>
    /// The argument checks run before the try block, so a null id or a null block list throws to
    /// the caller instead of becoming a Reasoning message.
    /// </summary>
    public GetTestCasesResponse GenerateUnitTestsForBlocks(ComponentIdentity automationId, IEnumerable<int> selectedBlockPartIds, CancellationToken cancellationToken)
    {
      if (ComponentIdentity.IsNullOrEmpty(automationId))
      {
        throw new ArgumentNullException(nameof(automationId));
      }

      if (selectedBlockPartIds == null)
      {
        throw new ArgumentNullException(nameof(selectedBlockPartIds));
      }

      return InternalGenerateUnitTests(automationId, selectedBlockPartIds, cancellationToken);
    }

    public int GetExistingTestCaseCount(ComponentIdentity automationId)
    {
      if (ComponentIdentity.IsNullOrEmpty(automationId))
      {
        throw new ArgumentNullException(nameof(automationId));
      }

      return mUnitTestsSerializer.GetTestCaseCount(automationId);
    }

    /// <summary>
    /// Returns the prompt engine's response on success. Every failure gives a new response with
    /// only Reasoning set, so callers have to check for missing test cases rather than catch
    /// exceptions.
    /// </summary>
    private GetTestCasesResponse InternalGenerateUnitTests(ComponentIdentity automationId, IEnumerable<int> selectedBlockPartIds, CancellationToken cancellationToken)
    {
      try
      {
        // selectedRaslLines is filled by the helper and holds the RASL line indices of the
        // selected blocks, or nothing when no blocks were selected.
        var rasl = mRaslAutomationHelperService.GetRasl(automationId, selectedBlockPartIds, out var selectedRaslLines);

        // An empty or whitespace-only RASL stops the process before any test-case data is loaded.
        if (string.IsNullOrWhiteSpace(rasl))
        {
          return new GetTestCasesResponse { Reasoning = RASL_RETRIEVAL_FAILED };
        }

        // Cancellation is checked before each costly step, so a cancelled request skips loading
        // test cases and building the prompt.
        if (cancellationToken.IsCancellationRequested)
        {
          return new GetTestCasesResponse { Reasoning = CANCELLED_MESSAGE };
        }

        var existingTestCasesJson = mUnitTestsSerializer.GetTestCasesJson(automationId);

        if (cancellationToken.IsCancellationRequested)
        {
          return new GetTestCasesResponse { Reasoning = CANCELLED_MESSAGE };
        }

        // The existing test-case JSON is passed to the prompt as is, even if it is null or empty.
        var prompt = BuildPromptData(rasl, existingTestCasesJson, selectedRaslLines);
        
        // The cancellation token is also passed to the prompt engine; an
        // OperationCanceledException thrown from there is handled below.
        return mAutopilotPromptEngine.ExecutePrompt<GetTestCasesResponse>(prompt, cancellationToken);
      }
      catch (OperationCanceledException)
      {
        // Cancellation that surfaces as an exception gets the same message as the explicit checks.
        return new GetTestCasesResponse { Reasoning = CANCELLED_MESSAGE };
      }
      catch (Exception ex)
      {
        // Other errors are logged, and their message is returned as Reasoning.
        mLogger.LogError<UnitTestsGenerationService>(StudioLoggerConsts.AUTOPILOT, ex, ERROR_GENERATING_UNIT_TESTS);
        return new GetTestCasesResponse { Reasoning = ex.Message };
      }
    }

    /// <summary>
    /// Chooses the prompt key: "GetTestCasesForBlocks" with a third placeholder holding the
    /// selected lines when at least one line is selected, otherwise "GetTestCases" with just the
    /// RASL and the existing tests.
    /// </summary>
    private PromptData BuildPromptData(string rasl, string existingTestCasesJson, SortedSet<int> selectedRaslLines)
    {
      if (selectedRaslLines != null && selectedRaslLines.Count > 0)
      {
        var selectedBlocksRasl = BuildSelectedBlocksRasl(rasl, selectedRaslLines);
        return new PromptData
        {
          Area = "Autopilot",
          PromptKey = "GetTestCasesForBlocks",
          Placeholders = new Dictionary<string, string>
          {
            { RASL_PLACEHOLDER, rasl },
            { EXISTING_TEST_CASES_PLACEHOLDER, existingTestCasesJson },
            { SELECTED_BLOCKS_PLACEHOLDER, selectedBlocksRasl }
          }
        };
      }

      return new PromptData
      {
        Area = "Autopilot",
        PromptKey = "GetTestCases",
        Placeholders = new Dictionary<string, string>
        {
          { RASL_PLACEHOLDER, rasl },
          { EXISTING_TEST_CASES_PLACEHOLDER, existingTestCasesJson }
        }
      };
    }

    /// <summary>
    /// Picks the selected lines out of the RASL by zero-based index. Because SortedSet is used,
    /// they come out in ascending order without duplicates.
    /// </summary>
    private string BuildSelectedBlocksRasl(string rasl, SortedSet<int> selectedRaslLines)
    {
      if (selectedRaslLines == null || selectedRaslLines.Count == 0)
      {
        return string.Empty;
      }

      // StringSplitOptions.None keeps blank lines, so indices still line up with the RASL's real
      // line positions.
      var raslLines = rasl.Split(mLineSeparators, StringSplitOptions.None);
      // Indices outside the split range are skipped quietly. For example, the RASL "a\nb\r\nc"
      // with {0, 2, 5} gives "a" and "c" joined by Environment.NewLine.
      return string.Join(Environment.NewLine,
        selectedRaslLines.Where(i => i >= 0 && i < raslLines.Length).Select(i => raslLines[i]));
    }
  }
}
