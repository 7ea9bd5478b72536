/*
 * Holds the automation designer's surface and block-arrangement options. Category and DisplayName
 * let a property grid group and label them. Clone copies every option into a new instance. The
 * grid and arrangement enums are written to JSON as names through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Torrovio.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Torrovio.RaltaRix.Design.Models;

[Configuration("TorrovioStudioConfig", ConfigurationLocation.Default)]
public class AutomationDesignerOptionsModel : ICloneable
{
    public const string SECTION_NAME = "AutomationDesigner";

    #region Automation surface

    /// <summary>
    /// DefaultValue(true) matches the initializer, so a property grid treats true as unmodified.
    /// </summary>
    [DefaultValue(true)]
    [Category("Automation surface")]
    [DisplayName("Snap to grid")]
    public bool SnapToGrid { get; set; } = true;

    [Category("Automation surface")]
    [DisplayName("Grid style")]
    public AutomationDesignerGridStyle GridStyle { get; set; }

    /// <summary>
    /// Defaults to 20 by 20; Size is a struct, so Clone gives the copy its own value.
    /// </summary>
    [Category("Automation surface")]
    [DisplayName("Grid size")]
    public Size GridSize { get; set; } = new Size(20, 20);

    [Category("Automation surface")]
    [DisplayName("Show design component names")]
    public bool ShowDesignCompNames { get; set; }

    #endregion

    #region Arrange blocks

    [Category("Arrange blocks")]
    [DisplayName("Apply on automation open")]
    public bool ArrangeOnAutomationOpen { get; set; }

    [Category("Arrange blocks")]
    [DisplayName("Default option")]
    public AutoArrangeOptions ArrangeDefaultOption { get; set; }

    [Category("Arrange blocks")]
    [DisplayName("Fit to view")]
    public bool ArrangeWithFitToView { get; set; }

    /// <summary>
    /// Defaults to 30; the vertical margin below defaults to 20.
    /// </summary>
    [Category("Special block positions")]
    [DisplayName("Horizontal margin")]
    public float ArrangeHorizontalMargin { get; set; } = 30;

    [Category("Special block positions")]
    [DisplayName("Vertical margin")]
    public float ArrangeVerticalMargin { get; set; } = 20;

    /// <summary>
    /// RefreshProperties.All makes a property grid re-query every property when this one changes.
    /// </summary>
    [Category("Special block positions")]
    [RefreshProperties(RefreshProperties.All)]
    [DisplayName("Entry and exit blocks")]
    public bool ArrangeEntryExitBlocks { get; set; }

    [Category("Special block positions")]
    [DisplayName("Entry block position")]
    public Point ArrangeEntryBlockPosition { get; set; } = new(0, 0);

    [Category("Special block positions")]
    [DisplayName("Exit label position")]
    public Point ArrangeExitLabelPosition { get; set; } = new(0, 0);

    #endregion

    /// <summary>
    /// Copies each property by hand, so a property added to the class must also be added here, or
    /// clones will hold its default.
    /// </summary>
    public object Clone()
    {
        return new AutomationDesignerOptionsModel
        {
            ArrangeHorizontalMargin = ArrangeHorizontalMargin,
            ArrangeVerticalMargin = ArrangeVerticalMargin,
            GridStyle = GridStyle,
            ShowDesignCompNames = ShowDesignCompNames,
            SnapToGrid = SnapToGrid,
            GridSize = GridSize,
            ArrangeOnAutomationOpen = ArrangeOnAutomationOpen,
            ArrangeDefaultOption = ArrangeDefaultOption,
            ArrangeWithFitToView = ArrangeWithFitToView,
            ArrangeEntryExitBlocks = ArrangeEntryExitBlocks,
            ArrangeEntryBlockPosition = ArrangeEntryBlockPosition,
            ArrangeExitLabelPosition = ArrangeExitLabelPosition
        };
    }
}

/// <summary>
/// Serialized by name, not number, so renaming a member changes stored values while reordering does
/// not.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum AutomationDesignerGridStyle
{
    None,
    Dot,
    Cross,
    Line,
    HorizontalLine,
    VerticalLine
}

[JsonConverter(typeof(StringEnumConverter))]
public enum AutoArrangeOptions
{
    // includes wrapped lines extension
    ExtendLines,
    RetainWrappedBlocks
}
