/*
 * Wraps an SAP tab strip and exposes its tab captions, the selected position and selection by
 * caption through a target of type ITabStripTarget. Reads and writes go through
 * VerifySapTabStripTarget on each call, while the event hooks use TabStripTarget, which casts the
 * unverified Target. SelectedTab maps between index and caption: the getter looks the caption up
 * in Tabs, and the setter hands the text to SelectTab, which scans the captions for a wildcard
 * match. Index changes reported by the target reach subscribers through FireEventAsynchronously.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.SAP.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;

#endregion

namespace RaltaRix.Adapters.SAP.Controls;

[ToolboxBitmap(typeof(System.Windows.Forms.TabControl))]
[DesignerCategory("Code")]
[System.ComponentModel.ToolboxItem(false)]
public class SapTabStrip : SapControl
{
    #region Members

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual int SelectedIndex
    {
        get => VerifySapTabStripTarget().SelectedIndex;
        set => VerifySapTabStripTarget().SelectedIndex = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual string SelectedTab
    {
        get
        {
            // Index and captions come from two separate target calls. An index outside 0 to
            // Length-1, such as -1, or 3 with three tabs, returns null instead of throwing.
            var index = VerifySapTabStripTarget().SelectedIndex;
            var tabs = VerifySapTabStripTarget().Tabs;

            if (index >= 0 && index < tabs.Length)
                return tabs[index];
            return null;
        }
        set
        {
            // Text that matches no tab raises BaseApplicationException naming that text, and the
            // selection is left unchanged.
            if (!SelectTab(value))
                throw new BaseApplicationException(String.Format("Could not find item with the text {0}.", value));
        }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    [Category("Data")]
    [Description("Gets an object representing the collection of the tab names contained in this Tabstrip.")]
    public virtual string[] Tabs => VerifySapTabStripTarget().Tabs;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.ProtectedMethods)]
    protected virtual ITabStripTarget TabStripTarget => Target as ITabStripTarget;

    /// <summary>
    /// Scans the tabs in order, selects the first caption for which CompareWildcardString reports a
    /// match, then stops. With tabs {"General", "Address"} and a pattern matching both, index 0 is
    /// selected. Returns false and changes nothing when no caption matches or the list is empty.
    /// </summary>
    public virtual bool SelectTab(string wildcard)
    {
        var success = false;
        var target = VerifySapTabStripTarget();
        var tabs = target.Tabs;
        for (var tabIndex = 0; tabIndex < tabs.Length; tabIndex++)
        {
            if (CompareWildcardString(wildcard, tabs[tabIndex]))
            {
                target.SelectedIndex = tabIndex;
                success = true;
                break;
            }
        }

        return success;
    }

    #endregion

    #region Events

    /// <summary>
    /// The SelectedIndexChanged event.
    /// </summary>
    [EventName("SelectedIndexChanged")] protected static readonly object SelectedIndexChangedEvent = new();

    #region Events & Delegates

    [ExpeditorPropertyDefinition("SelectedTab", ValueSource.Property, "SelectedIndex", ValueSetTechnique.Property,
        "SelectedIndex")]
    public event EventHandler SelectedIndexChanged
    {
        // Adding a handler also passes a callback that hooks OnSelectedIndexChanged to the
        // target's SelectedIndexChanged.
        add => AddEventHandler(SelectedIndexChangedEvent, value, () =>
        {
            TabStripTarget.SelectedIndexChanged += OnSelectedIndexChanged;
        });
        remove => RemoveEventHandler(SelectedIndexChangedEvent, value, () =>
        {
            TabStripTarget.SelectedIndexChanged -= OnSelectedIndexChanged;
        });
    }

    /// <summary>
    /// Forwards the event to any registered callbacks.
    /// </summary>
    /// <param name="sender">Caller of this method.</param>
    /// <param name="e">EventArgs</param>
    protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
    {
        // Hands the target's EventArgs to the handlers stored under SelectedIndexChangedEvent; the
        // sender is not passed on.
        FireEventAsynchronously(SelectedIndexChangedEvent, e);
    }

    #endregion

    #endregion

    #region Implementation of IWindowsControl

    /// <summary>
    /// Reports ITabStripTarget as the accepted target type.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(ITabStripTarget);
    }

    #endregion

    #region Implementation of ControlBase

    protected override void RegisterEvents()
    {
        base.RegisterEvents();

        // After the base registrations, re-hooks the target event only when a subscriber is stored
        // under the key.
        if (Events[SelectedIndexChangedEvent] != null)
            TabStripTarget.SelectedIndexChanged += OnSelectedIndexChanged;
    }

    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();

        if (Events[SelectedIndexChangedEvent] != null)
            TabStripTarget.SelectedIndexChanged -= OnSelectedIndexChanged;
    }

    #endregion

    #region Target Verification

    /// <summary>
    /// Returns the <see cref="ITabStripTarget"/> as a strongly-typed object if able.
    /// </summary>
    /// <returns>The SAP <see cref="ITabStripTarget"/> interface.</returns>
    [MemberVisibility(MemberVisibilityLevel.ProtectedMethods)]
    protected virtual ITabStripTarget VerifySapTabStripTarget()
    {
        return VerifyTarget() as ITabStripTarget;
    }

    #endregion
}
