/*
 * Asks whether to run the project or run an analysis, then hands control to the matching child
 * capability. The chosen index maps back to a label in mCapabilities, and that label picks the
 * capability in a switch. The labels therefore serve as both display text and dispatch keys.
 */
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.Design.Services;
using Torrovio.Autopilot.Design.Capabilities.Run.RunProject;

namespace Torrovio.Autopilot.Design.Capabilities.Run;

[Service(typeof(IRunCapability))]
public class RunCapability : BaseCapability, IRunCapability
{
    protected internal const string CHOICE_PROJECT ="Run project";
    protected internal const string CHOICE_ANALYSIS = "Run analysis";
    /// <summary>
    /// The array order sets what each index means: choice 0 is the project run and choice 1 is the
    /// analysis run.
    /// </summary>
    private static readonly string[] mCapabilities = [CHOICE_PROJECT, CHOICE_ANALYSIS];

    public RunCapability(IDIProvider diProvider) : base(diProvider)
    {
    }

    public override void Execute()
    {
        int userChoice = AutopilotController.GetUserChoice(
            "Do you want to run the project or run analysis for an automation or the project?", mCapabilities);

        // A negative index means no choice was made, and a cancel also stops here before the array
        // is indexed.
        if (userChoice < 0 || IsCanceled) return;

        string choiceValue = mCapabilities[userChoice];
        ExecuteCapability(choiceValue);
    }

    private void ExecuteCapability(string capabilityType)
    {
        // A label that matches neither constant falls through, and nothing is executed.
        switch (capabilityType)
        {
            case CHOICE_PROJECT:
                ExecuteCapability<RunProject.IRunProjectCapability>();
                return;
            case CHOICE_ANALYSIS:
                ExecuteCapability<RunAnalysis.IRunAnalysisCapability>();
                return;
        }
    }
}
