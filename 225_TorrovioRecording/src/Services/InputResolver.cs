/*
 * Decides where a recorded step's input comes from: nothing, an existing parameter or variable
 * binding, another control holding a matching value, or a static literal. Both public methods wrap
 * the raw value in an InputInfo (reusing one passed in), derive the input type via
 * GetInputDataType and then settle InputType; only GetInputInfo asks the shared
 * IControlAccessMonitor for matching controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;

namespace Torrovio.Recording.Services
{
  /// <summary>
  /// Service that takes an <see cref="InputInfo"/> object and determines its input type.
  /// </summary>
  [Service(typeof(IInputResolver), ServiceType.Singleton, SupportedContainers.Agent)]
  public class InputResolver : IInputResolver
  {
    /// <summary>
    /// Source of candidate controls whose current values match an input; queried only by
    /// GetInputInfo.
    /// </summary>
    private readonly IControlAccessMonitor mControlAccessMonitor;

    /// <summary>
    /// Creates a new <see cref="InputResolver"/> instance.
    /// </summary>
    /// <param name="controlAccessMonitor"></param>
    public InputResolver(IControlAccessMonitor controlAccessMonitor)
    {
      mControlAccessMonitor = controlAccessMonitor;
    }

    /// <summary>
    /// Returns an <see cref="InputInfo"/> object for the given step information.
    /// </summary>
    public InputInfo GetInputInfo(global::RaltaRix.Design.ComponentIdentity controlId, object targetId, MemberData memberData, object inputValue)
    {
      if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(controlId))
      {
        throw new ArgumentNullException("controlId");
      }

      if (targetId == null)
      {
        throw new ArgumentNullException("targetId");
      }

      if (memberData == null)
      {
        throw new ArgumentNullException("memberData");
      }

      // Get the existing input info object or create a new
      InputInfo inputInfo = inputValue as InputInfo ?? new InputInfo() { InputValue = inputValue };

      // Get the concrete type
      Type inputDataType = GetInputDataType(memberData);

      // Can't handle void types. Return original input info.
      if (inputDataType == null)
      {
        // Members without input, such as events or parameterless methods, become None with the
        // value left as passed.
        inputInfo.InputType = InputTypes.None;
        inputInfo.InputValue = inputValue is InputInfo ? inputInfo.InputValue : inputValue;
        return inputInfo;
      }

      // Check for a parameter info
      if ((inputInfo.InputType == InputTypes.Parameter && inputInfo.ParameterInfo != null) ||
        (inputInfo.InputType == InputTypes.Variable && inputInfo.VariableInputInfo != null))
      {
        // An existing parameter or variable binding is returned untouched, so re-resolving a step
        // does not overwrite it with a control match or a static value.
        return inputInfo;
      }

      // Null or empty-string values skip matching and fall through to Static; any other value,
      // including whitespace or non-string objects, is looked up.
      bool isNullOrEmpty = inputInfo.InputValue == null || inputInfo.InputValue is string stringInputValue && string.IsNullOrEmpty(stringInputValue);
      if (!isNullOrEmpty)
      {
        // Check for any matches
        var matches = mControlAccessMonitor.FindMatches(inputDataType, inputInfo.InputValue).
          Where(t => !targetId.Equals(t.Id));
        // The step's own target is excluded by Id; for example a value in control A that is also
        // present in control B makes B the SelectedTarget.
        TargetDataInfo firstMatch = matches.FirstOrDefault();
        if (firstMatch != null)
        {
          inputInfo.InputType = InputTypes.Control;
          inputInfo.SelectedTarget = firstMatch;
          // Clearing first keeps a reused InputInfo from carrying stale candidates; the list holds
          // every match, with the first also stored as SelectedTarget.
          inputInfo.MatchingTargets.Clear();
          inputInfo.MatchingTargets.AddRange(matches);

          return inputInfo;
        }
      }

      // No matches found or unsupported data type, set static
      inputInfo.InputType = InputTypes.Static;
      return inputInfo;
    }

    /// <summary>
    /// Default manual step input behavior, which is just to return the object passed in wrapped in an InputInfo if not already.
    /// </summary>
    /// <returns>An InputInfo of the inputValue object passed in, whether it is already an InputInfo or not.</returns>
    public InputInfo GetManualStepInputInfo(MemberData memberData, object inputValue)
    {
      if (memberData == null)
      {
        throw new ArgumentNullException("memberData");
      }

      // Manual steps do no control matching, so only the type check and a Parameter binding decide
      // the outcome; a Variable binding is not preserved here and ends up Static.
      InputInfo inputInfo = inputValue is InputInfo ? (InputInfo)inputValue : new InputInfo()
      {
        InputValue = inputValue
      };

      // Get the concrete type
      Type inputDataType = GetInputDataType(memberData);

      // Can't handle void types. Return original input info.
      if (inputDataType == null)
      {
        inputInfo.InputType = InputTypes.None;
        inputInfo.InputValue = inputValue is InputInfo ? inputInfo.InputValue : inputValue;
        return inputInfo;
      }

      // Check for a parameter info
      if (inputInfo.InputType == InputTypes.Parameter && inputInfo.ParameterInfo != null)
      {
        return inputInfo;
      }

      inputInfo.InputType = InputTypes.Static;
      return inputInfo;
    }

    /// <summary>
    /// Maps the member to the type its input would have: the first parameter of a method (null when
    /// it takes none), the property type for a get or set, and null for any other usage, which
    /// callers treat as no input.
    /// </summary>
    private Type GetInputDataType(MemberData memberData)
    {
      switch (memberData.MemberUsage)
      {
        case MemberUsage.Method:
          MethodInfo mi = memberData.MemberInfo as MethodInfo;
          var pis = mi.GetParameters();

          return pis.Length == 0 ? null : pis[0].ParameterType;
        case MemberUsage.PropertySet:
        case MemberUsage.PropertyGet:
          var prop = memberData.MemberInfo as PropertyInfo;
          return prop.PropertyType;
        default:
          // Events don't have any input
          return null;
      }
    }
  }
}
