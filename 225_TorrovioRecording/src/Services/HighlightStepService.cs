/*
 * Visually marks a recorded step's control in its application. Highlight blinks the control twice
 * and then leaves it highlighted, RemoveHighlight clears it, and FlashHighlight runs a full
 * blink-and-clear in the background through the task runner, ignoring any error. CanHighlight asks
 * the step's application whether its control can be highlighted.
 */
using System;

using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Recording.Services
{
  /// <summary>
  /// This class is used to highlight a recorded step.
  /// </summary>
  [ServiceAttribute(typeof(IHighlightStepService), ServiceType.Message, SupportedContainers.Studio | SupportedContainers.Sandbox)]
  public class HighlightStepService : IHighlightStepService
  {
    // A wait time in milliseconds between lights on/off for blinking play
    protected internal int HighlightLag { get; set; } = 250;

    private readonly ITaskRunner mTaskRunner;
    private readonly IPauseService mPauseService;

    public HighlightStepService(ITaskRunner taskRunner, IPauseService pauseService)
    {
      mTaskRunner = taskRunner;
      mPauseService = pauseService;
    }

    /// <summary>
    /// This function checks if its possible to highlight the step control.
    /// </summary>
    /// <param name="step">The selected step.</param>
    /// <returns><c>True</c> if it can highlight the step, <c>False</c> otherwise.</returns>
    public bool CanHighlight(Step step)
    {
      // A null step gives null through the null-conditional operator, and "== true" turns that
      // into false.
      return step?.Application.CanHighlight(step.ControlId) == true;
    }

    /// <summary>
    /// This function highlights the step control of the specified step.
    /// </summary>
    /// <param name="step">The step to highlight.</param>
    /// <event cref="NotHighlightableException" />
    public void Highlight(Step step)
    {
      if (step == null)
      {
        throw new ArgumentNullException(nameof(step));
      }

      // Each cycle takes two lags; at 250 ms, the two cycles blink for 1000 ms before the final
      // highlight is left on.
      for (int i = 0; i < 2; i++)
      {
        step.Application.Highlight(step.ControlId);
        // Waiting goes through the pause service rather than the thread directly, and the lag is
        // settable, so the timing can be changed.
        mPauseService.Sleep(HighlightLag);
        step.Application.RemoveHighlight(step.ControlId);
        mPauseService.Sleep(HighlightLag);
      }

      step.Application.Highlight(step.ControlId);
    }

    /// <summary>
    /// This function removes the highlight on the step control.
    /// </summary>
    /// <param name="step">The step to remove highlight.</param>
    /// <event cref="NotHighlightableException" />
    public void RemoveHighlight(Step step)
    {
      if (step == null)
      {
        throw new ArgumentNullException(nameof(step));
      }

      step.Application.RemoveHighlight(step.ControlId);
    }

    /// <summary>
    /// Highlight the step control without any error exceptions
    /// </summary>
    /// <param name="step">The step to highlight.</param>
    public void FlashHighlight(Step step)
    {
      if (step == null)
      {
        throw new ArgumentNullException(nameof(step));
      }

      // The null check runs on the caller's thread so that exception still reaches the caller; the
      // blink itself runs through the task runner.
      mTaskRunner.Run(() => FlashHighlightProc(step));
    }

    private void FlashHighlightProc(Step step)
    {
      // Highlight then RemoveHighlight leaves the control unhighlighted at the end, and any
      // exception, including the NotHighlightableException the other methods declare, is
      // discarded.
      try
      {
        Highlight(step);
        RemoveHighlight(step);
      }
      catch { }
    }
  }
}
