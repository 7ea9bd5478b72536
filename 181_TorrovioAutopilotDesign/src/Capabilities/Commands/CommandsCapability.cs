/*
 * Lists every discoverable capability the current context can run, lets the user pick one, and
 * runs it through ExecuteCapability. Profiles are sorted and de-duplicated by display label. The
 * resulting list order drives both the prompt and the lookup of the chosen profile.
 */
using System;
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Commands;

[Service(typeof(ICommandsCapability), ServiceType.Singleton, SupportedContainers.VisualStudio)]
public class CommandsCapability : BaseCapability, ICommandsCapability
{
    private const string COMMANDS_PROMPT = "Here are the commands that you can use when working with me.";
    private readonly ICapabilityProvider mCapabilityProvider;
    private readonly ICapabilityProfileService mCapabilityProfileService;
    private readonly IAutopilotContextService mAutopilotContextService;

    public CommandsCapability(
        IDIProvider diProvider,
        ICapabilityProvider capabilityProvider,
        ICapabilityProfileService capabilityProfileService,
        IAutopilotContextService autopilotContextService)
        : base(diProvider)
    {
        mCapabilityProvider = capabilityProvider;
        mCapabilityProfileService = capabilityProfileService;
        mAutopilotContextService = autopilotContextService;
    }

    public override void Execute()
    {
        // A profile's label is its DisplayName, or its profile name when DisplayName is null.
        // Grouping after sorting keeps only the first profile per label, so ToDictionary below
        // meets no duplicate keys.
        var capabilityProfiles = mCapabilityProfileService.GetCapabilityProfiles()
            .Where(c => c.IsDiscoverable && mAutopilotContextService.CanExecute(c))
            .OrderBy(c => c.DisplayName ?? mCapabilityProfileService.GetCapabilityProfileName(c))
            .GroupBy(c => c.DisplayName ?? mCapabilityProfileService.GetCapabilityProfileName(c)).Select(g => g.First())
            .ToList();

        // Keys are labels and values are 'label - description', or just the label when the
        // description is empty, e.g. 'Combine - Merge automations'.
        var capabilityDisplayNameToDescriptionMap = capabilityProfiles
            .ToDictionary(
                c => c.DisplayName ?? mCapabilityProfileService.GetCapabilityProfileName(c),
                c => (c.DisplayName ?? mCapabilityProfileService.GetCapabilityProfileName(c)) + 
                     (!string.IsNullOrEmpty(c.Description) ? " - " + (c.Description ?? string.Empty) : ""));

        // The returned index is applied directly to capabilityProfiles, whose order the dictionary
        // was built from.
        var commandIndex = AutopilotController.GetUserChoice(
            COMMANDS_PROMPT,
            null,
            capabilityDisplayNameToDescriptionMap.Keys,
            UserChoiceType.List,
            capabilityDisplayNameToDescriptionMap.Values.ToArray());

        if (IsCanceled)
        {
            return;
        }

        // A negative or out-of-range choice ends the run silently.
        if (commandIndex < 0 || commandIndex >= capabilityProfiles.Count)
        {
            return;
        }

        var selectedProfile = capabilityProfiles[commandIndex];
        // The capability is looked up by its profile name, not by the label that was shown.
        var capabilityName = mCapabilityProfileService.GetCapabilityProfileName(selectedProfile);

        try
        {
            var capability = mCapabilityProvider.GetCapability(capabilityName);
            if (capability == null)
            {
                AutopilotController.AddResponse($"Unable to find command: {capabilityName}");
                return;
            }

            ExecuteCapability(capability);
        }
        catch (Exception ex)
        {
            // Any failure while resolving or running the chosen command is logged and reported to
            // the user instead of leaving Execute.
            Logger.LogError<CommandsCapability>(Torrovio.Design.StudioLoggerConsts.AUTOPILOT, ex, $"Error executing command: {capabilityName}");
            AutopilotController.AddResponse($"An error occurred while executing the {capabilityName} command.");
        }
    }
}
