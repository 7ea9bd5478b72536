using System;
using System.Collections.Generic;
using System.Drawing;

using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// What the context action window is opened with: the automation, the blocks selected in it,
/// where the window goes, the context-action capabilities offered and what to do once it closes.
/// </summary>
public class ContextActionModel
{
    public ComponentIdentity AutomationId { get; set; }

    public IEnumerable<int> SelectedBlockPartIds { get; set; }

    public int SelectedBlocksCount { get; set; }

    public Point ContextActionDialogPosition { get; set; }

    public List<ContextActionCapabilityModel> Capabilities { get; set; } = new List<ContextActionCapabilityModel>();

    public Action OnClosed { get; set; }
}
