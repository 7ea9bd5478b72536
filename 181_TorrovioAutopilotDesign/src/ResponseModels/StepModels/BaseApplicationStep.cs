/*
 * Common data for steps that target a control in an application: identifiers, control and
 * container details, window handles, screen rectangles and position. The nint handle fields are
 * pointer-sized, so their range follows process bitness.
 */
using System.Drawing;
using System.Text.Json.Serialization;
using Torrovio.Design.Models;
using Torrovio.RASL.Design.Recording.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class BaseApplicationStep : BaseAutomationStep
{
    public string ApplicationName { get; set; }
    public string SuggestedName { get; set; }
    public string ApplicationId { get; set; }
    public int UserActionId { get; set; }
    public int ElementReferenceId { get; set; }
    public bool IsInterrogated { get; set; }
    public string RecordingId { get; set; }
    public string ControlName { get; set; }
    public Rectangle ApplicationBoundingRectangle { get; set; }
    public Rectangle GlobalBoundingRectangle { get; set; }
    public string Id { get; set; }

    public nint WindowHandle { get; set; }
    public int Depth { get; set; }
    public string ContainerName { get; set; }
    public nint ContainerWindowHandle { get; set; }
    public string TopLevelContainerName { get; set; }
    public string TopLevelContainerControlType { get; set; }
    public nint TopLevelContainerWindowHandle { get; set; }
    public Rectangle ContainerBoundingRectangle { get; set; }
    public int ContainerDepth { get; set; }

    /// <summary>
    /// This attribute comes from System.Text.Json, which Json.NET does not honour. The step
    /// converter writes Technology in no case.
    /// </summary>
    [JsonIgnore]
    public TechnologyType Technology { get; set; }
    public string ControlType { get; set; }
    public int Position { get; set; }
    public int Length { get; set; }
}
