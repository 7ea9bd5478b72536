/*
 * Carries the outcome of login detection to event handlers: either just a state, or the detected
 * steps together with the index range they span in the step list.
 */
using Torrovio.Recording.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Recording.Services
{
  /// <summary>
  /// Event args for the LoginStepsDetected event.
  /// </summary>
  public class LoginStepsDetectedEventArgs : EventArgs
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="state">The state of login detection.</param>
    public LoginStepsDetectedEventArgs(LoginDetectionState state)
    {
      // Only State is set here, so StartIndex and EndIndex stay 0 and Steps stays null.
      State = state;
    }

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="startIndex">The start of the detected steps.</param>
    /// <param name="endIndex">The end of the detected steps.</param>
    /// <param name="steps">The detected login steps.</param>
    public LoginStepsDetectedEventArgs(int startIndex, int endIndex, IEnumerable<Step> steps)
    {
      StartIndex = startIndex;
      EndIndex = endIndex;
      Steps = steps;
      // State is derived from the steps rather than passed in: an empty sequence gives None, and
      // any step gives Detected.
      State = steps.Any() ? LoginDetectionState.Detected : LoginDetectionState.None;
    }

    /// <summary>
    /// The login steps.
    /// </summary>
    public IEnumerable<Step> Steps { get; }

    /// <summary>
    /// The state of the detection.
    /// </summary>
    public LoginDetectionState State { get; }

    /// <summary>
    /// The index in the step list where detection began.
    /// </summary>
    public int StartIndex { get; }

    /// <summary>
    /// The index in the step list where detection ended.
    /// </summary>
    public int EndIndex { get; }
  }
}
