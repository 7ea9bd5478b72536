using System;
using System.Collections.Generic;
using System.Linq;

using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.GenerateUnitTests;
using Torrovio.Autopilot.Design.Capabilities.UpdateAutomation;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.ContextActions;

/// <summary>
/// Gives one action for each context action capability of the selection: the action runs its capability
/// (by its profile name) for the automation and the blocks selected.
/// </summary>
[Service(typeof(IContextActionService), ServiceType.Singleton, SupportedContainers.Studio)]
public class ContextActionService : IContextActionService
{
    private readonly ICapabilityProvider mCapabilityProvider;
    private readonly ICapabilityExecutor mCapabilityExecutor;

    public ContextActionService(ICapabilityProvider capabilityProvider, ICapabilityExecutor capabilityExecutor)
    {
        mCapabilityProvider = capabilityProvider;
        mCapabilityExecutor = capabilityExecutor;
    }

    public IEnumerable<IContextAction> GetActions(ContextActionModel args)
    {
        if (args == null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        return (args.Capabilities ?? Enumerable.Empty<ContextActionCapabilityModel>())
            .Select(capability => (IContextAction)new ContextAction(this, capability.CapabilityName, capability.DisplayName ?? capability.CapabilityName) { Model = args })
            .ToList();
    }

    private void Execute(string? capabilityName, ContextActionModel model)
    {
        if (string.IsNullOrWhiteSpace(capabilityName))
        {
            return;
        }

        ICapability capability = mCapabilityProvider.GetCapability(capabilityName!);
        if (capability == null)
        {
            return;
        }

        switch (capability)
        {
            case IGenerateUnitTestsCapability generateUnitTests:
                generateUnitTests.AutomationId = model?.AutomationId;
                generateUnitTests.SelectedBlockPartIds = model?.SelectedBlockPartIds;
                break;
            case IUpdateAutomationCapability updateAutomation:
                updateAutomation.AutomationId = model?.AutomationId;
                updateAutomation.SelectedBlockPartIds = model?.SelectedBlockPartIds;
                break;
        }

        mCapabilityExecutor.Execute(capability);
    }

    private sealed class ContextAction : IContextAction
    {
        public ContextAction(ContextActionService service, string? capabilityName, string displayName)
        {
            CapabilityName = capabilityName;
            DisplayName = displayName;
            Action = () => service.Execute(CapabilityName, Model);
        }

        public string? CapabilityName { get; }

        public string DisplayName { get; }

        public Action Action { get; }

        public ContextActionModel Model { get; set; }
    }
}
