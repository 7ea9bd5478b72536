/*
 * Recognises a login sequence at the end of a recorded step list: a username entry, then a
 * password entry, then a click on a login control, possibly with unrelated steps in between.
 * IsLoginDetected scans the newest few steps backwards and hands each to one of three classifiers.
 * Each classifier asks IComponentInfoService for the control's type name and applies a chain of
 * filters: member usage, control type substring, sensitivity, member name, then name markers
 * matched against ControlName and then TargetId. All matching is case-insensitive substring search
 * except the member-name check.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Torrovio.Recording.Services
{
  [Service(typeof(ILoginDetectionService), ServiceType.Singleton, SupportedContainers.Agent)]
  public class LoginDetectionService : ILoginDetectionService
  {
    /// <summary>
    /// With 10 steps the searched window is indices 4 to 9; lists of 3 to 6 steps are searched
    /// whole.
    /// </summary>
    private const int STEPS_TO_LOOK_BACK = 6;
    private readonly IComponentInfoService mComponentInfoService;
    /// <summary>
    /// Marker lists are matched as substrings, so "Text" also matches a type name such as
    /// "TextBox", and "log" matches "btnLogin" or "txtLoginId".
    /// </summary>
    private readonly string[] mTextBoxControlTypeName = new string[] { "Text" };
    private readonly string[] mLoginControlTypeName = new string[] { "Button", "Image", "Link" };
    /// <summary>
    /// Unlike the marker lists, method and property names are compared with exact, case-sensitive
    /// equality through Contains.
    /// </summary>
    private readonly string[] mLoginMethods = new string[] { "PerformClick", "PerformClick2" };
    private readonly string[] mPropertyNames = new string[] { "Text", "SendKeys", "SetValue" };
    private readonly string[] mUserControlNames = new string[] { "user", "usr", "id", "email", "phone", "log" };
    private readonly string[] mPasswordControlNames = new string[] { "pass", "pwd", "pword" };
    private readonly string[] mLoginControlNames = new string[] { "log", "sign", "lgn", "submit", "go", "next" };

    /// <summary>
    /// The constructor.
    /// </summary>
    public LoginDetectionService(IComponentInfoService componentInfo)
    {
      this.mComponentInfoService = componentInfo;
    }

    /// <summary>
    /// Determines if login was detected.
    /// </summary>
    /// <param name="steps">The list of steps.</param>
    /// <param name="userNameStep">The step with the username.</param>
    /// <param name="passwordStep">The step with the password.</param>
    /// <param name="loginStep">The step with the login.</param>
    /// <returns>True if login was detected.</returns>
    public bool IsLoginDetected(IEnumerable<Step> steps, out Step userNameStep, out Step passwordStep, out Step loginStep)
    {
      if (steps == null)
      {
        throw new ArgumentNullException("steps");
      }

      // All outputs start null so they are defined on every false return; they are set together
      // only when a full username, password and login trio is found.
      loginStep = null;
      passwordStep = null;
      userNameStep = null;

      bool hasPassword = false;
      bool hasLoginButton = false;

      // To find a login flow we need at least three steps. And will look at the last six steps so that
      // there can be other things in between like navigation or additional callbacks to the recorder.
      if (steps.Count() < 3)
      {
        return false;
      }

      IEnumerable<Step> last6Steps;
      if (steps.Count() <= STEPS_TO_LOOK_BACK)
      {
        // Reversing puts the newest step first, so the loop walks backwards in time: login click,
        // then password, then username.
        last6Steps = steps.Reverse();
      }
      else
      {
        last6Steps = steps.Where((e, i) => (i >= steps.Count() - STEPS_TO_LOOK_BACK)).Reverse();
      }

      // Seeded with the second-newest step, but it is reported only after being replaced by a real
      // password step, because a true result requires hasPassword.
      Step ps = last6Steps.ElementAt(1);
      foreach (Step stp in last6Steps)
      {
        // We need a login button first so check for that first.
        if (!hasLoginButton)
        {
          // The newest step must be the login click; any other step there ends detection at once
          // without looking further back.
          if (this.IsLoginStep(stp))
          {
            hasLoginButton = true;
            continue; // go onto the next step, since there is no need to check if the step is a password
          }
          else
          {
            // Not found so bail out. If there isn't a login button there isn't a login flow
            return false;
          }
        }

        // We have a login button, now lets see if we have a password
        if (!hasPassword && this.IsPasswordStep(stp))
        {
          // Only the newest password step is taken; once hasPassword is set the IsPasswordStep
          // call is skipped, so later steps are tested only as usernames, and steps matching
          // neither are passed over.
          ps = stp;
          hasPassword = true;
        }
        else
        {
          // If we have a passord next we can check if this is the username
          if (hasPassword && this.IsUserNameStep(stp))
          {
            // Trace: steps [navigate, user, pass, click] reverse to [click, pass, user, navigate];
            // click sets hasLoginButton, pass sets ps, and user returns true here with the click
            // as loginStep.
            loginStep = last6Steps.First();
            passwordStep = ps;
            userNameStep = stp;
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Determines if the step is a login step.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <returns>True if this is a login step.</returns>
    public bool IsLoginStep(Step step)
    {
      if (step == null)
      {
        return false;
      }
      var manualStep = step as Models.ManualStep;
      if (manualStep != null)
      {
        return false;
      }

      // A null step or ManualStep returns false before this lookup, but the component type is
      // fetched before the usage check, so every other step costs one lookup.
      var ct = this.mComponentInfoService.GetComponentType(step.ControlId);
      string controlTypeName = ct.Name;

      bool match = false;

      // Check to see if this is a method and often steps that change values use property
      if (step.MemberData.MemberUsage != Shared.Models.MemberUsage.Method)
      {
        return false;
      }

      // If this is a button or other controls or links check for those.
      foreach (var c in this.mLoginControlTypeName)
      {
        if (controlTypeName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          match = true;
          break;
        }
      }
      if (!match)
      {
        return false;
      }

      // Check if there are methods that are specific to the controls
      if (!this.mLoginMethods.Contains(step.MemberData.MemberInfo.Name))
      {
        return false;
      }

      // Check to see if this matches known naming conventions. Only for names
      foreach (var c in this.mLoginControlNames)
      {
        // A name match wins before TargetId is consulted; for example a Button named "btnSignIn"
        // calling PerformClick passes through "sign".
        if (step.ControlName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          return true;
        }
      }

      // Check target id since sometimes data is tagged into the ID
      foreach (var c in this.mLoginControlNames)
      {
        // TargetId may be null; the null-conditional then yields a null int?, and null >= 0 is
        // false, so such a step fails this check.
        if (step.TargetId?.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Username steps are the non-sensitive counterpart of password steps: a Text-type control set
    /// or read through Text, SendKeys or SetValue, whose name or TargetId contains a user marker
    /// such as "email".
    /// </summary>
    private bool IsUserNameStep(Step step)
    {
      var ct = this.mComponentInfoService.GetComponentType(step.ControlId);
      string controlTypeName = ct.Name;

      bool match = false;

      // Check to see if this is a property or method
      if (step.MemberData.MemberUsage != Shared.Models.MemberUsage.PropertySet && step.MemberData.MemberUsage != Shared.Models.MemberUsage.PropertyGet && step.MemberData.MemberUsage != Shared.Models.MemberUsage.Method)
      {
        return false;
      }

      // Check to see if this is a TextBox or other combo of controls
      foreach (var c in this.mTextBoxControlTypeName)
      {
        if (controlTypeName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          match = true;
          break;
        }
      }
      if (!match)
      {
        return false;
      }

      // Check to see if this is sensitive
      if (step.IsControlSensitive)
      {
        return false;
      }

      // Check if there are methods that are specific to the controls
      if (!this.mPropertyNames.Contains(step.MemberData.MemberInfo.Name))
      {
        return false;
      }

      // Check to see if this matches known naming conventions
      foreach (var c in this.mUserControlNames)
      {
        if (step.ControlName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          return true;
        }
      }

      // Check target id since sometimes data is tagged into the ID
      foreach (var c in this.mUserControlNames)
      {
        if (step.TargetId?.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same filter chain as IsUserNameStep with the sensitivity test inverted, so a single step can
    /// never be classified as both username and password.
    /// </summary>
    private bool IsPasswordStep(Step step)
    {
      var ct = this.mComponentInfoService.GetComponentType(step.ControlId);
      string controlTypeName = ct.Name;

      bool match = false;

      // Check to see if this is a property or method
      if (step.MemberData.MemberUsage != Shared.Models.MemberUsage.PropertySet && step.MemberData.MemberUsage != Shared.Models.MemberUsage.PropertyGet && step.MemberData.MemberUsage != Shared.Models.MemberUsage.Method)
      {
        return false;
      }

      // Check to see if this is not sensitive
      if (!step.IsControlSensitive)
      {
        return false;
      }

      // Check to see if this is a TextBox or other combo of controls
      foreach (var c in this.mTextBoxControlTypeName)
      {
        if (controlTypeName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          match = true;
          break;
        }
      }
      if (!match)
      {
        return false;
      }

      // Check if there are methods that are specific to the controls
      if (!this.mPropertyNames.Contains(step.MemberData.MemberInfo.Name))
      {
        return false;
      }

      // Check to see if this matches known naming conventions
      foreach (var c in this.mPasswordControlNames)
      {
        if (step.ControlName.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          return true;
        }
      }

      // Check target id since sometimes data is tagged into the ID
      foreach (var c in this.mPasswordControlNames)
      {
        if (step.TargetId?.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)
        {
          return true;
        }
      }

      return false;
    }
  }
}
