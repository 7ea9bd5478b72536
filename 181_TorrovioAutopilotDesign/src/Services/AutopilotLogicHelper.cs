/*
 * Fills in design-time details on Autopilot results from the application model's technology.
 * FixupCandidateElementModel parses that technology onto a candidate element. For web applications
 * whose adapter supplies metadata, it also copies the window handle and URL into the element's
 * metadata. FixupAutomationSteps uses the same parsed technology to choose which step helper
 * routine adjusts the generated steps.
 */
#nullable disable
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.Design.Models;
using Torrovio.AI.Services;
using Torrovio.RASL.Design.Recording.Models;
using System;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.Services;

[Service(typeof(IAutopilotLogicHelper), ServiceType.Static, SupportedContainers.Studio)]
public class AutopilotLogicHelper : IAutopilotLogicHelper
{
    private readonly IStepHelper mStepHelper;

    public AutopilotLogicHelper(IStepHelper stepHelper)
    {
        mStepHelper = stepHelper;
    }

    public void FixupCandidateElementModel(CandidateElementModel candidateElement, ApplicationModel appModel, IDesignComponent adapterComponent)
    {
        // Adapters that are not IAutopilotAdapter leave the candidate untouched, including its
        // Technology.
        if (adapterComponent is IAutopilotAdapter autopilotAdapter)
        {
            IDictionary<string, object> candidateElementMetadata = autopilotAdapter.AutopilotInfoProvider.GetCandidateElementMetadata();

            // If Technology does not parse, TryParse leaves technology at the default
            // TechnologyType value, and that value is still assigned below.
            _ = Enum.TryParse(appModel.Technology, out TechnologyType technology);
            candidateElement.Technology = technology;

            if (candidateElement.Technology == TechnologyType.Web && candidateElementMetadata is not null)
            {
                if (candidateElementMetadata.TryGetValue("WindowHandle", out var windowHandle))
                {
                    // The unboxing cast succeeds only when the metadata value is a boxed IntPtr;
                    // the same handle is written to both the top-level container and the control.
                    var windowHandleValue = (IntPtr)windowHandle;
                    candidateElement.TopLevelContainer.Metadata["WindowHandle"] = windowHandleValue;
                    candidateElement.ControlModel.Metadata["WindowHandle"] = windowHandleValue;
                }

                if (candidateElementMetadata.TryGetValue("URL", out var url))
                {
                    candidateElement.ControlModel.Metadata["URL"] = (string)url;
                }
            }
        }
    }

    public void FixupAutomationSteps(IEnumerable<BaseAutomationStep> steps, ApplicationModel applicationModel)
    {
        // An unparsed technology takes the default enum value and lands in the Windows branch
        // unless that value is Web or Text.
        _ = Enum.TryParse(applicationModel.Technology, out TechnologyType technology);

        if (technology == TechnologyType.Web)
        {
            mStepHelper.FixupUwaApplicationSteps(steps, applicationModel);
        }
        else if (technology == TechnologyType.Text)
        {
            mStepHelper.FixupTextApplicationSteps(steps, applicationModel);
        }
        else
        {
            mStepHelper.FixupWindowsApplicationSteps(steps, applicationModel);
        }
    }
}
