/*
 * Matches a VirtualControl by the text of a label that lies next to it. Initialize searches for a
 * label at the configured side of the control; if none has text, it tries the other sides and
 * keeps the first side that yields text. IsMatch asks the control for labels on the stored side,
 * within Tolerance pixels, and compares their text exactly with the stored text. The control's own
 * GetLabels method performs the geometric search.
 */
#region Using Directives

using RaltaRix.Adapters.Virtual.VirtualTargets;
using System.ComponentModel;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

[Description("Label Match Rule")]
[MatchRule(typeof(VirtualControl), MatchRuleAllow.Allow)]
public class VirtualControlLabelMatchRule : VirtualControlMatchRule
{
    /// <summary>
    /// A label must lie within 20 pixels of the control unless Tolerance is changed.
    /// </summary>
    private const int DEFAULT_TOLERANCE = 20;

    private string mLabel;
    private LocationMode mLocation;
    /// <summary>
    /// Tolerance is passed unchanged into every GetLabels call, so it affects both Initialize and
    /// IsMatch.
    /// </summary>
    private int mTolerance = DEFAULT_TOLERANCE;
    /// <summary>
    /// By default only label controls are considered. Setting this to false lets any neighbouring
    /// control's text serve as the label.
    /// </summary>
    private bool mLabelsOnly = true;

    #region Public Enumerations

    /// <summary>
    /// GetLabels casts this enum to the interface's LocationMode by underlying value (Left=0,
    /// Above=1, Below=2, Right=3), so the order of the members decides which side is requested.
    /// </summary>
    public enum LocationMode
    {
        Left,
        Above,
        Below,
        Right
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the text of the label that the control should match against.
    /// </summary>
    [Description("The text of the label to match.")]
    public string Text
    {
        get { return (this.mLabel); }
        set { this.mLabel = value; }
    }

    /// <summary>
    /// Gets or sets the location of the label that the control should match against.
    /// </summary>
    [Description("The location of the label to match, relative to the control.")]
    public LocationMode Location
    {
        get { return (this.mLocation); }
        set { this.mLocation = value; }
    }

    /// <summary>
    /// Gets or sets the tolerance of the search area.
    /// </summary>
    [Description("The distance, in pixels, to search for a label.")]
    public int Tolerance
    {
        get { return (this.mTolerance); }
        set { this.mTolerance = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether other controls should be searched when looking for a label.
    /// </summary>
    [Description("If true, only labels will be searched. Otherwise all controls will be searched.")]
    public bool SearchLabelsOnly
    {
        get { return (this.mLabelsOnly); }
        set { this.mLabelsOnly = value; }
    }
    #endregion

    /// <summary>
    /// Initializes the specified control.
    /// </summary>
    /// <param name="control">The <see cref="Control"/> representing the control to initialize from.</param>
    public override void Initialize(VirtualControl control)
    {
        // The first try uses the current Location, which defaults to Left. For example, if no text
        // is found on the Left but "Name:" lies above, Location ends as Above and Text as "Name:".
        this.Text = this.GetBestFitLabel(control, this.Location, this.SearchLabelsOnly);

        // No best fit text was returned. Try every mode - Above, Right, Below, Left.
        if (string.IsNullOrEmpty(this.Text))
        {
            // The fallback order is Above, Right, Below. If Location was already Above, that side
            // is simply searched a second time.
            this.Location = LocationMode.Above;
            this.Text = this.GetBestFitLabel(control, this.Location, this.SearchLabelsOnly);
        }

        if (string.IsNullOrEmpty(this.Text))
        {
            this.Location = LocationMode.Right;
            this.Text = this.GetBestFitLabel(control, this.Location, this.SearchLabelsOnly);
        }

        if (string.IsNullOrEmpty(this.Text))
        {
            this.Location = LocationMode.Below;
            this.Text = this.GetBestFitLabel(control, this.Location, this.SearchLabelsOnly);
        }

        if (string.IsNullOrEmpty(this.Text))
        {
            // When no side yields text, Location returns to Left and Text stays null.
            this.Location = LocationMode.Left;
        }
    }

    /// <summary>
    /// Determines whether the <see cref="VirtualControl"/> matches this instance.
    /// </summary>
    /// <param name="control">The <see cref="VirtualControl"/> candidate to evaluate for matching.</param>
    /// <returns>
    /// 	<c>true</c> if the specified control is match; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsMatch(VirtualControl control)
    {
        // The labels are searched again at match time, so the result depends on the current layout
        // and not on the layout at Initialize.
        VirtualControl[] controls = this.GetLabels(control, this.Location, this.SearchLabelsOnly);

        foreach (var ctrl in controls)
        {
            // The string == comparison is ordinal and case-sensitive, and the first equal text
            // wins. An empty label array gives false.
            if (ctrl.Text == this.Text)
            {
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// Given a location mode, returns the 'best-fit' label along that <paramref name="mode"/> that is within the specified <paramref name="Tolerance"/>.
    /// </summary>
    /// <remarks>This method uses a simple 'first found' heuristic.</remarks>
    /// <param name="mode">The location to search for labels. Labels must be within the specified <paramref name="Tolerance"/> and along the specified <paramref name="mode"/>.</param>
    /// <param name="searchLabelsOnly">If true, only labels will be searched. Otherwise, all controls will be searched.</param>
    /// <returns></returns>
    private string GetBestFitLabel(VirtualControl control, LocationMode mode, bool searchLabelsOnly)
    {
        // The labels come in the order that GetLabels returns them. The first non-empty text wins,
        // and null is returned when none has text.
        VirtualControl[] controls = this.GetLabels(control, mode, searchLabelsOnly);

        // At this point, we have a collection of labels along the specified mode OR other
        // controls (if search labels only is set to false). Since this method uses a
        // simple 'first found' heuristic, we just return the first non empty text.
        if (controls.Length > 0)
        {
            foreach (VirtualControl v in controls)
            {
                if (!string.IsNullOrEmpty(v.Text))
                {
                    return (v.Text);
                }
            }
        }

        return (null);
    }

    /// <summary>
    /// Gets the labels for the specified mode.
    /// </summary>
    /// <param name="mode">The mode.</param>
    /// <param name="searchLabelsOnly">If true, only labels will be searched, otherwise all controls will be searched.</param>
    /// <returns></returns>
    private VirtualControl[] GetLabels(VirtualControl control, LocationMode mode, bool searchLabelsOnly)
    {
        // The control is passed both as the receiver and as the argument, so the search is made
        // around that same control.
        return (control.GetLabels(control, (RaltaRix.Virtual.Interfaces.LocationMode)mode, this.Tolerance, searchLabelsOnly));
    }
}
