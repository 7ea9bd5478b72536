/*
 * Lets a step expose all the automation steps nested inside it as a single sequence.
 */
using System.Collections.Generic;

using RaltaRix.Design;

using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public interface INestedStep
{
    IEnumerable<BaseAutomationStep> GetAllNestedSteps();
}
