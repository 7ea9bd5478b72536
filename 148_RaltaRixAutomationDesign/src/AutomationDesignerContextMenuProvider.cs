/*
 * Builds the right-click menu for the automation designer control and keeps it up to date. Each
 * menu command is sent to that control, to the arrange provider, or to the UI and Autopilot
 * bridges taken from the automator's services. The constructor resolves those collaborators and
 * then runs Initialize, which creates every item once and places the fixed layout on the main
 * menu. Each time a menu is requested, AddCommonMenuItems appends the shared undo, clipboard and
 * debug items. UpdateMenuItemStatus then recomputes visibility and enabled state from the
 * control's current edit, debugger and label state. Dispose releases every item and clears the
 * references, after which the provider cannot be used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Provides context menu commands for the Automation Designer control
  /// </summary>
  [ToolboxItem(false)]
  public class AutomationDesignerContextMenuProvider : IDisposable
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public AutomationDesignerContextMenuProvider(AutomationDesignerControl automationDesignerControl)
    {
      // The automator, the selection service and all handlers are reached through the control, so
      // a null argument fails here before any menu item is built.
      mAutomationDesignerControl = automationDesignerControl ?? throw new ArgumentNullException(nameof(automationDesignerControl));
      mAutomator = automationDesignerControl.Automator ?? throw new ArgumentNullException(nameof(automationDesignerControl.Automator));
      // Find Usages reads the primary selection from this service, so a site without one is
      // rejected here rather than when the command runs.
      mSelectionService = mAutomator.Site?.GetService<ISelectionService>(true) ?? throw new ArgumentNullException(nameof(mAutomator.Site));
      mAutomationUIBridge = mAutomator.ServiceContainer.GetService<IAutomationUIBridge>(true);
      mAutopilotBridge = mAutomator.ServiceContainer.GetService<IAutopilotBridge>(true);
      // Initialize reads the control's IsReadOnly and the fields set above, so it has to run last.
      Initialize();
    }

    /// <summary>
    /// Call dispose for any components started
    /// </summary>
    public void Dispose()
    {
      // Dispose of the main menu and its subcomponents
      if (mMainMenu is not null)
      {
        // Items currently on the main menu are disposed first. The field-by-field blocks below
        // then cover items that were never placed on it, such as the Add sub-items or entries left
        // out in read-only mode.
        mMainMenu.Items.ForEach<ToolStripItem>(i => i.Dispose(), true);
        mMainMenu.Items.Clear();
        mMainMenu.Dispose();
        // Every block sets its field to null after disposing it, so a later call to Dispose finds
        // nothing left in that block.
        mMainMenu = null;
      }

      // Dispose of the Open Overview menu item
      if (mOpenOverview is not null)
      {
        mOpenOverview.Dispose();
        mOpenOverview = null;
      }

      // Dispose of the Find usages menu items
      if (mFindUsages is not null)
      {
        mFindUsages.Dispose();
        mFindUsages = null;
      }

      // Dispose of the Add Item menu.
      if (mAddItem is not null)
      {
        // The drop-down holds the sub-items, so it is disposed and detached before the parent item
        // itself.
        mAddItem.DropDown?.Dispose();
        mAddItem.DropDown = null;

        mAddItem.Dispose();
        mAddItem = null;
      }

      // Dispose of the Add... menu items.
      if (mAddComment is not null)
      {
        mAddComment.Dispose();
        mAddComment = null;
      }

      if (mAddEntryPoint is not null)
      {
        mAddEntryPoint.Dispose();
        mAddEntryPoint = null;
      }
      if (mAddExitPoint is not null)
      {
        mAddExitPoint.Dispose();
        mAddExitPoint = null;
      }

      if (mAddLabel is not null)
      {
        mAddLabel.Dispose();
        mAddLabel = null;
      }

      // Dispose of the Jump to menu items
      if (mJumpTo is not null)
      {
        mJumpTo.DropDown?.Dispose();
        mJumpTo.DropDown = null;

        mJumpTo.Dispose();
        mJumpTo = null;
      }

      // Dispose of the undo engine menu items
      if (mCut is not null)
      {
        mCut.Dispose();
        mCut = null;
      }

      if (mCopy is not null)
      {
        mCopy.Dispose();
        mCopy = null;
      }

      if (mPaste is not null)
      {
        mPaste.Dispose();
        mPaste = null;
      }

      if (mDelete is not null)
      {
        mDelete.Dispose();
        mDelete = null;
      }

      if (mUndo is not null)
      {
        mUndo.Dispose();
        mUndo = null;
      }

      if (mRedo is not null)
      {
        mRedo.Dispose();
        mRedo = null;
      }

      // Dispose of the separators
      if (mSeparator1 is not null)
      {
        mSeparator1.Dispose();
        mSeparator1 = null;
      }

      if (mSeparator2 is not null)
      {
        mSeparator2.Dispose();
        mSeparator2 = null;
      }

      // Dispose of the debugging menu items
      if (mStop is not null)
      {
        mStop.Dispose();
        mStop = null;
      }

      if (mContinue is not null)
      {
        mContinue.Dispose();
        mContinue = null;
      }

      if (mStepInto is not null)
      {
        mStepInto.Dispose();
        mStepInto = null;
      }

      if (mStepOut is not null)
      {
        mStepOut.Dispose();
        mStepOut = null;
      }

      if (mStepOver is not null)
      {
        mStepOver.Dispose();
        mStepOver = null;
      }


      // Dispose of the remaining separators
      if (mSeparator3 is not null)
      {
        mSeparator3.Dispose();
        mSeparator3 = null;
      }

      if (mSeparator4 is not null)
      {
        mSeparator4.Dispose();
        mSeparator4 = null;
      }

      if (mSeparator5 is not null)
      {
        mSeparator5.Dispose();
        mSeparator5 = null;
      }

      // Dispose of the Arrange blocks menu items
      if (mArrangeBlocks is not null)
      {
        mArrangeBlocks.DropDown?.Dispose();
        mArrangeBlocks.DropDown = null;

        mArrangeBlocks.Dispose();
        mArrangeBlocks = null;
      }

      // Dispose of the Retain wrapped blocks and Extend lines
      if (mArrangeRetainWrappedBlocks is not null)
      {
        mArrangeRetainWrappedBlocks.Dispose();
        mArrangeRetainWrappedBlocks = null;
      }
      if (mArrangeExtendLines is not null)
      {
        mArrangeExtendLines.Dispose();
        mArrangeExtendLines = null;
      }

      // Dispose of the auto arrange provider
      if (mAutomationDesignerArrangeProvider is not null)
      {
        mAutomationDesignerArrangeProvider.Dispose();
        mAutomationDesignerArrangeProvider = null;
      }

      // Open Automation values
      if (mOpenAutomationValues is not null)
      {
        mOpenAutomationValues.Dispose();
        mOpenAutomationValues = null;
      }

      // Dispose of the Ask Autopilot menu item
      if (mAskAutopilot is not null)
      {
        mAskAutopilot.Dispose();
        mAskAutopilot = null;
      }

      if (mAskAutopilotSeparator is not null)
      {
        mAskAutopilotSeparator.Dispose();
        mAskAutopilotSeparator = null;
      }


      // Once these are cleared, GetMenu and the handlers would dereference null, so the provider
      // must not be used after Dispose.
      mAutomator = null;
      mAutomationDesignerControl = null;
      mSelectionService = null;
    }

    /// <summary>
    /// Get the main context menu
    /// </summary>
    /// <returns></returns>
    public GoContextMenuStrip GetMenu() { AddCommonMenuItems(mMainMenu); return mMainMenu; }

    /// <summary>
    /// Appends the shared items to any context menu, main or not, and then refreshes their state.
    /// Every add is guarded by Contains, so calling this each time a menu opens leaves the layout
    /// unchanged after the first call. The order is fixed: Ask AI Assistant on top, then undo and
    /// redo, then clipboard and delete, then the debug commands.
    /// </summary>
    public void AddCommonMenuItems(GoContextMenuStrip menu)
    {
      // Add the Ask Autopilot menu item at the top if it is not already present and we are not in a debug session
      if (!menu.Items.Contains(mAskAutopilot) && !mAutomationDesignerControl.IsDebuggerActive())
      {
        // Index 0 and 1 put the assistant entry and its separator above all other items. Once
        // added they stay, because nothing here removes them when a debug session starts later.
        menu.Add(0, mAskAutopilot);
        menu.Add(1, mAskAutopilotSeparator);
      }

      // Add separator and undo engine menu items if needed
      // We need to avoid a double separator
      if (menu.Items.Count > 0
        && !menu.Items.Contains(mSeparator1)
        && menu.Items[menu.Items.Count - 1] is not ToolStripSeparator)
        menu.Add(mSeparator1);
      // Before this point mSeparator1 is appended only if the menu has items, does not yet hold it
      // and does not end in a separator. The main menu from Initialize already holds mSeparator1,
      // so it is skipped there. A menu ending in a normal item gets one, and an empty menu during
      // debugging gets none.
      if (!menu.Items.Contains(mUndo))
        menu.Add(mUndo);
      if (!menu.Items.Contains(mRedo))
        menu.Add(mRedo);

      // Add separator and undo engine menu items if needed
      if (!menu.Items.Contains(mSeparator2))
        menu.Add(mSeparator2);
      if (!menu.Items.Contains(mCut))
        menu.Add(mCut);
      if (!menu.Items.Contains(mCopy))
        menu.Add(mCopy);
      if (!menu.Items.Contains(mPaste))
        menu.Add(mPaste);
      if (!menu.Items.Contains(mDelete))
        menu.Add(mDelete);

      // Add separator and debugging menu items if needed
      if (!menu.Items.Contains(mSeparator3))
        menu.Add(mSeparator3);
      if (!menu.Items.Contains(mStop))
        menu.Add(mStop);
      if (!menu.Items.Contains(mContinue))
        menu.Add(mContinue);
      if (!menu.Items.Contains(mSeparator4))
        menu.Add(mSeparator4);
      if (!menu.Items.Contains(mStepInto))
        menu.Add(mStepInto);
      if (!menu.Items.Contains(mStepOut))
        menu.Add(mStepOut);
      if (!menu.Items.Contains(mStepOver))
        menu.Add(mStepOver);

      // Passing whether this is the main menu lets the status update hide main-only items
      // (overview, usages, Add, Jump To, debug commands) when the shared items sit on another
      // menu.
      UpdateMenuItemStatus(menu == mMainMenu);
    }

    #region - Context menu handlers -

    #region - Undo engine menus -
    /// <summary>
    /// Undo the last modification
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnUndo(object sender, EventArgs e) => mAutomationDesignerControl.Undo();

    /// <summary>
    /// Marks the last undone change as redone.
    /// </summary>
    void OnRedo(object sender, EventArgs e) => mAutomationDesignerControl.Redo();

    /// <summary>
    /// Copy and Cut forward to the control; their enabled state comes from CanCopy and CanCut in
    /// UpdateUndoEngineMenus.
    /// </summary>
    void OnCopy(object sender, EventArgs e) => mAutomationDesignerControl.Copy();

    void OnCut(object sender, EventArgs e) => mAutomationDesignerControl.Cut();

    void OnPaste(object sender, EventArgs e)
    {
      // Check to see if the clipboard contains a designer format that we support. It can be empty if the user has just canceled the operation
      IDataObject dataObject = Clipboard.GetDataObject();

      // The format check keeps Paste from acting on an empty clipboard or on unrelated clipboard
      // data. Pasted content is placed at the control's LastContextMenuLocation.
      if (dataObject is not null && dataObject.GetDataPresent(AutomationDesignerControl.COPY_PASTE_FORMAT))
        mAutomationDesignerControl.Paste(mAutomationDesignerControl.LastContextMenuLocation);
    }
    #endregion

    /// <summary>
    /// Deletes whatever the control currently reports as its Selection.
    /// </summary>
    private void OnDelete(object sender, EventArgs e) => mAutomationDesignerControl.DeleteSelection(mAutomationDesignerControl.Selection);

    void OnAddComment(object sender, EventArgs e) => mAutomationDesignerControl.AddComment(mAutomationDesignerControl.LastContextMenuLocation);

    /// <summary>
    /// The new label starts with an empty name.
    /// </summary>
    void OnAddLabel(object sender, EventArgs e) => mAutomationDesignerControl.AddLabelHost(mAutomationDesignerControl.LastContextMenuLocation, string.Empty);

    /// <summary>
    /// Adds an entry point
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnAddEntryPoint(object sender, EventArgs e) => mAutomationDesignerControl.AddEntryPoint(mAutomationDesignerControl.LastContextMenuLocation);

    /// <summary>
    /// Adds an exit point
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnAddExitPoint(object sender, EventArgs e) => mAutomationDesignerControl.AddExitPoint(mAutomationDesignerControl.LastContextMenuLocation, null);

    void OnJump(object sender, EventArgs e)
    {
      // This handler is wired only to the entries built in UpdateJumpToMenus, whose Tag holds the
      // target label's UniqueId. Any other sender or an empty Tag throws.
      if (sender is not GoToolStripMenuItem menuItem)
        throw new ArgumentException("sender must be of type GoToolStripMenuItem.");

      if (menuItem.Tag is null)
        throw new ArgumentException("'JumpToLabel' is called but 'Tag' is null.", nameof(sender));

      // The cast holds because UpdateJumpToMenus stores label.UniqueId, a ComponentIdentity, in
      // Tag.
      mAutomationDesignerControl.AddJump((ComponentIdentity)menuItem.Tag);
    }

    private void OnOpenOverview(object sender, EventArgs e)
    {
      // The bridge is looked up on the automator's site on each click. When none is registered,
      // the command does nothing.
      if (mAutomator.Site.GetService<IAutomationUIBridge>() is not IAutomationUIBridge bridge)
        return;

      // The automator must also implement IDesignComponent, otherwise this cast throws
      // InvalidCastException.
      bridge.OpenAutomationOverview(((IDesignComponent)mAutomator).Id, true);
    }

    void OnFindUsages(object sender, EventArgs e)
    {
      // With nothing selected there is nothing to search for.
      if (mSelectionService.SelectionCount <= 0)
        return;

      // Find the UI bridge implementation
      if (mAutomator.Site.GetService<IAutomationUIBridge>() is not IAutomationUIBridge bridge)
        return;

      // Records whether the connectable-host path already reported, so the generic component path
      // runs only as a fallback.
      bool findUsagesReported = false;

      // Check if it is IConnectableHost
      if (mSelectionService.PrimarySelection is IConnectableHost connectableHost &&
         connectableHost.InstanceUniqueId != ComponentIdentity.Empty &&
         connectableHost.MemberInfo is not null)
      {
        // A connectable host qualifies only with a non-empty instance id and a MemberInfo. Its
        // IsHostingService result is passed along with the id.
        bridge.FindUsages(connectableHost.InstanceUniqueId, connectableHost.IsHostingService());
        findUsagesReported = true;
      }

      // If not, check if it is an IComponent with a unique id and if so call IAutomationUIBridge.FindUsages
      if (!findUsagesReported)
        if (mSelectionService.PrimarySelection is IComponent currentComponent)
        {
          // Any other component is searched by the unique id from ExtendedProperty, always with
          // false as the second argument. An empty id means no search is made.
          ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(currentComponent);
          if (uniqueId != ComponentIdentity.Empty)
            bridge.FindUsages(uniqueId, false);
        }
    }

    /// <summary>
    /// The debug handlers forward to the control. UpdateDebugMenus enables stepping and Continue
    /// only while the debugger is paused, while Stop stays enabled whenever it is visible.
    /// </summary>
    void OnStepOver(object sender, EventArgs e) => mAutomationDesignerControl.StepOver();

    void OnStepOut(object sender, EventArgs e) => mAutomationDesignerControl.StepOut();

    void OnStepInto(object sender, EventArgs e) => mAutomationDesignerControl.StepInto();

    void OnContinue(object sender, EventArgs e) => mAutomationDesignerControl.Continue();

    void OnStop(object sender, EventArgs e) => mAutomationDesignerControl.Stop();


    /// <summary>
    /// Opens the Automation Values (debugger window)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnShowAutomationValues(object sender, EventArgs e) => mAutomationUIBridge.ShowAutomationValues();
    #endregion

    #region - Helper methods -
    /// <summary>
    /// Create the menu.
    /// </summary>
    private void Initialize()
    {
      // Created first and owned here; the Arrange blocks handlers call it and Dispose releases it.
      mAutomationDesignerArrangeProvider = new AutomationDesignerArrangeProvider(mAutomationDesignerControl);

      // Create the context menu
      mMainMenu = new(mAutomationDesignerControl);

      // Initialize the Open automation values menu item
      mOpenAutomationValues = new GoToolStripMenuItem("Open Automation values", OnShowAutomationValues);

      // Initialize Open Overview menu item
      mOpenOverview = new GoToolStripMenuItem("Open Automation Overview", OnOpenOverview);

      // Initialize Find Usages... menu item
      mFindUsages = new GoToolStripMenuItem("Find Usages...", OnFindUsages);

      // Initialize Add menu items
      mAddItem = new GoToolStripMenuItem("Add");
      // The Add sub-items each carry a Ctrl+Shift shortcut. Their handlers insert the new element
      // at the control's LastContextMenuLocation.
      mAddComment = new GoToolStripMenuItem("Comment", OnAddComment, Keys.Control | Keys.Shift | Keys.M);
      mAddEntryPoint = new GoToolStripMenuItem("Entry Point", OnAddEntryPoint, Keys.Control | Keys.Shift | Keys.E);
      mAddExitPoint = new GoToolStripMenuItem("Exit Point", OnAddExitPoint, Keys.Control | Keys.Shift | Keys.X);
      mAddLabel = new GoToolStripMenuItem("Label", OnAddLabel, Keys.Control | Keys.Shift | Keys.L);

      // Initialize the Jump to menu item
      mJumpTo = new GoToolStripMenuItem("Jump To");

      // Initialize the Arrange blocks menu item
      mArrangeBlocks = new GoToolStripMenuItem("Arrange blocks");
      // Both Arrange entries call ArrangeBlocks on the arrange provider and differ only in the
      // AutoArrangeOptions value they pass.
      mArrangeExtendLines = new GoToolStripMenuItem("Extend lines", OnArrange_ExtendLines);
      mArrangeRetainWrappedBlocks = new GoToolStripMenuItem("Retain wrapped blocks", OnArrange_RetainWrappedBlocks);

      // Initialize undo engine menu items
      mCut = new GoToolStripMenuItem("Cu&t", OnCut);
      mCopy = new GoToolStripMenuItem("Cop&y", OnCopy);
      mPaste = new GoToolStripMenuItem("&Paste", OnPaste);
      mDelete = new GoToolStripMenuItem("&Delete", OnDelete);
      mUndo = new GoToolStripMenuItem("&Undo", OnUndo);
      mRedo = new GoToolStripMenuItem("&Redo", OnRedo);

      // Initialize debugging menu items
      mStop = new GoToolStripMenuItem("Stop", OnStop);
      mContinue = new GoToolStripMenuItem("Continue", OnContinue);
      mStepInto = new GoToolStripMenuItem("Step into", OnStepInto);
      mStepOut = new GoToolStripMenuItem("Step out", OnStepOut);
      mStepOver = new GoToolStripMenuItem("Step over", OnStepOver);

      // Initialize the Ask Autopilot menu item
      mAskAutopilot = new GoToolStripMenuItem("Ask AI Assistant", OnAskAutopilot);
      mAskAutopilotSeparator = new GoToolStripSeparator();

      // Initialize the undo engine separators
      mSeparator1 = new GoToolStripSeparator();
      mSeparator2 = new GoToolStripSeparator();
      mSeparator3 = new GoToolStripSeparator();
      mSeparator4 = new GoToolStripSeparator();
      mSeparator5 = new GoToolStripSeparator();

      // Assign static menu items
      if (!mAutomationDesignerControl.IsReadOnly)
      {
        // Create a group for Open overview menu
        mMainMenu.Add(mOpenOverview);
      }

      // In read-only mode only Jump To and mSeparator1 are placed here. The other items are still
      // created, so status updates and Dispose can set or release them. For an editable designer
      // the order is: Open Automation Overview, Find Usages, Open Automation values, Add, Jump To,
      // separator, Arrange blocks, separator.
      if (!mAutomationDesignerControl.IsReadOnly)
      {
        // Create a group for Find Usages...
        mMainMenu.Add(mFindUsages);

        // Open automation values
        mMainMenu.Add(mOpenAutomationValues);

        // Create a group for Add... sub menu items
        mMainMenu.AddGroupItem(mAddItem);
      }

      // Create a group for Jump to
      mMainMenu.AddGroupItem(mJumpTo);

      if (!mAutomationDesignerControl.IsReadOnly)
      {
        // Separator
        mMainMenu.Add(mSeparator5);

        // Create a group for Arrange blocks sub menus
        mMainMenu.AddGroupItem(mArrangeBlocks);
        mArrangeBlocks.DropDownItems.Add(mArrangeExtendLines);
        mArrangeBlocks.DropDownItems.Add(mArrangeRetainWrappedBlocks);
      }

      // Separator
      mMainMenu.Add(mSeparator1);

      // Create add sub menu items
      mAddItem.DropDownItems.Add(mAddComment);
      // The Add sub-items are attached even when the Add item itself was never placed on the menu.
      mAddItem.DropDownItems.Add(mAddEntryPoint);
      mAddItem.DropDownItems.Add(mAddExitPoint);
      mAddItem.DropDownItems.Add(mAddLabel);
    }

    /// <summary>
    /// Handles Arrange blocks menu items
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnArrange_RetainWrappedBlocks(object sender, EventArgs e) => mAutomationDesignerArrangeProvider.ArrangeBlocks(Torrovio.RaltaRix.Design.Models.AutoArrangeOptions.RetainWrappedBlocks);
    /// <summary>
    /// Handles Arrange blocks menu items
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void OnArrange_ExtendLines(object sender, EventArgs e) => mAutomationDesignerArrangeProvider.ArrangeBlocks(Torrovio.RaltaRix.Design.Models.AutoArrangeOptions.ExtendLines);

    /// <summary>
    /// Opens the assistant window for this automator's Id, using the same IDesignComponent cast as
    /// Open Overview.
    /// </summary>
    void OnAskAutopilot(object sender, EventArgs e) => mAutopilotBridge.ShowWindow(((IDesignComponent)mAutomator).Id);

    /// <summary>
    /// Recomputes every item's state just before the menu is shown. canModify is read once and
    /// shared by the undo, arrange, Add and Jump To decisions.
    /// </summary>
    private void UpdateMenuItemStatus(bool isMainMenu)
    {
      bool canModify = mAutomationDesignerControl.CanModify();
      UpdateUndoEngineMenus(canModify);
      UpdateDebugMenus(isMainMenu);
      UpdateArrangeBlocks(canModify);

      // Update static items
      var entryPointSymbol = mAutomationDesignerControl.GetEntryPoint();
      var exitPointCount = mAutomationDesignerControl.GetExitPoints().Count;

      mOpenOverview.Visible = isMainMenu;
      mFindUsages.Visible = isMainMenu;
      mAddItem.Visible = isMainMenu && canModify;
      mAddComment.Visible = isMainMenu && canModify;
      // Entry Point is offered only while none exists, so this menu never adds a second one.
      mAddEntryPoint.Visible = isMainMenu && canModify && entryPointSymbol == null;
      // Exit Point needs an existing entry point and is never offered for a Property automation.
      // For a Method it appears only while there are no exit points. For example, a Method with
      // one exit point hides it, a Method with none shows it, and any other type shows it whatever
      // the count.
      mAddExitPoint.Visible = isMainMenu && canModify && entryPointSymbol != null && mAutomationDesignerControl.AssetAutomationType != AssetAutomationType.Property &&
        (mAutomationDesignerControl.AssetAutomationType != AssetAutomationType.Method || exitPointCount == 0);
      // Jump To is shown only when at least one label exists. GetLabels then runs a second time
      // inside UpdateJumpToMenus to build the entries.
      mAddLabel.Visible = isMainMenu && canModify;

      // Update dynamic items
      UpdateJumpToMenus(isMainMenu && canModify && this.GetLabels().Count > 0);
    }

    private void UpdateUndoEngineMenus(bool canModify)
    {
      // Separators
      mSeparator1.Visible = canModify;
      mSeparator2.Visible = canModify;

      // Undo engine
      mUndo.Visible = canModify;
      mRedo.Visible = canModify;
      mCut.Visible = canModify;
      mCopy.Visible = canModify;
      mPaste.Visible = canModify;
      mDelete.Visible = canModify;

      // Enabled states are queried only when the items are visible.
      if (!canModify)
        return;

      // The Can* queries below are made through the control's IAutomationView interface.
      IAutomationView designerControl = mAutomationDesignerControl;

      // Force updated status
      mCut.Enabled = designerControl.CanCut();
      mCopy.Enabled = designerControl.CanCopy();
      mPaste.Enabled = designerControl.CanPaste();
      mDelete.Enabled = designerControl.CanDelete();
      mUndo.Enabled = designerControl.CanUndo();
      mRedo.Enabled = designerControl.CanRedo();
    }

    private void UpdateJumpToMenus(bool isVisible)
    {
      mJumpTo.Visible = isVisible;

      if (!isVisible)
        return;

      // Clear the menu
      while (mJumpTo.DropDownItems.Count > 0)
        mJumpTo.DropDownItems[0].Dispose();

      // The loop above empties the drop-down by disposing its first entry on each pass. In Windows
      // Forms that also removes the entry from the collection, so the count falls to zero. The
      // entries are then rebuilt from the current labels on every update.
      foreach (var label in this.GetLabels())
      {
        // Each entry shows the label's name and keeps its UniqueId in Tag for OnJump.
        var menuItem = new GoToolStripMenuItem(label.LabelName, OnJump)
        {
          Tag = label.UniqueId
        };
        mJumpTo.DropDownItems.Add(menuItem);
      }

      // The caller shows this menu only when at least one label exists, so it is normally enabled
      // whenever visible.
      mJumpTo.Enabled = mJumpTo.DropDownItems.Count > 0;
    }

    /// <summary>
    /// The separator and the Arrange blocks group share one visibility, so no lone separator
    /// remains when arranging is unavailable.
    /// </summary>
    private void UpdateArrangeBlocks(bool canModify)
    {
      // Update things only in designer
      mSeparator5.Visible = canModify;
      // Create a group for Arrange blocks sub menus
      mArrangeBlocks.Visible = canModify;
    }

    /// <summary>
    /// Returns all the label definiitons in the Automator
    /// </summary>
    /// <returns></returns>
    private List<LabelHost> GetLabels()
    {
      List<LabelHost> labels = [];
      // A missing automator, site or container yields an empty list rather than an exception.
      var components = mAutomator?.Site?.Container?.Components;
      if (components is null)
        return labels;

      // Every component in the container is scanned and only LabelHost instances are kept, in
      // container order.
      foreach (var label in components)
      {
        if (label is LabelHost labelHost)
          labels.Add(labelHost);
      }

      return labels;
    }

    private void UpdateDebugMenus(bool isMainMenu)
    {
      // The debug commands and Open Automation values appear only on the main menu, and only while
      // the debugger is active.
      bool isVisible = isMainMenu && mAutomationDesignerControl.IsDebuggerActive();

      // Update debugging items
      mSeparator3.Visible = isVisible;
      mStop.Visible = isVisible;
      mContinue.Visible = isVisible;
      mSeparator4.Visible = isVisible;
      mStepInto.Visible = isVisible;
      mStepOut.Visible = isVisible;
      mStepOver.Visible = isVisible;
      mOpenAutomationValues.Visible = isVisible;

      if (!isVisible)
        return;

      // Stop stays enabled while the automation runs. Stepping, Continue and the values window
      // need a paused debugger.
      bool isPaused = mAutomationDesignerControl.IsDebuggerPaused();

      mContinue.Enabled = isPaused;
      mStepInto.Enabled = isPaused;
      mStepOut.Enabled = isPaused;
      mStepOver.Enabled = isPaused;
      mOpenAutomationValues.Enabled = isPaused;
    }
    #endregion

    #region - Private members -
    // The GoViewAutomator presenter
    private IAutomator mAutomator;

    // The GoviewAutomator view
    private AutomationDesignerControl mAutomationDesignerControl;
    /// <summary>
    /// Created in Initialize and released in Dispose.
    /// </summary>
    private AutomationDesignerArrangeProvider mAutomationDesignerArrangeProvider;
    private ISelectionService mSelectionService;
    /// <summary>
    /// Resolved once in the constructor from the automator's service container; used only to open
    /// the automation values window.
    /// </summary>
    private readonly IAutomationUIBridge mAutomationUIBridge;
    /// <summary>
    /// Resolved once in the constructor; used only by the Ask AI Assistant command.
    /// </summary>
    private readonly IAutopilotBridge mAutopilotBridge;

    // Menu strip
    GoContextMenuStrip mMainMenu;

    #region - Static Items Menu -

    // Arrange blocks menu item
    GoToolStripMenuItem mArrangeBlocks;

    // Retain wrapped blocks menu item
    GoToolStripMenuItem mArrangeRetainWrappedBlocks;

    // Extends flow lines menu item
    GoToolStripMenuItem mArrangeExtendLines;

    // Open Overview menu item
    GoToolStripMenuItem mOpenOverview;

    // Find Usages...
    GoToolStripMenuItem mFindUsages;

    // Insert menu items
    GoToolStripMenuItem mAddItem;
    /// <summary>
    /// These live in mAddItem's drop-down, not on the main menu directly.
    /// </summary>
    GoToolStripMenuItem mAddComment;
    GoToolStripMenuItem mAddEntryPoint;
    GoToolStripMenuItem mAddExitPoint;
    GoToolStripMenuItem mAddLabel;

    // Jump to menu item
    GoToolStripMenuItem mJumpTo;

    // Undo engine menu items
    GoToolStripMenuItem mCut;
    GoToolStripMenuItem mCopy;
    GoToolStripMenuItem mPaste;
    GoToolStripMenuItem mDelete;
    GoToolStripMenuItem mUndo;
    GoToolStripMenuItem mRedo;
    /// <summary>
    /// Each separator has one role. mSeparator1 comes before undo and redo, mSeparator2 before the
    /// clipboard commands, mSeparator3 before Stop and Continue, mSeparator4 before the step
    /// commands and mSeparator5 before Arrange blocks.
    /// </summary>
    ToolStripSeparator mSeparator1;
    ToolStripSeparator mSeparator2;
    ToolStripSeparator mSeparator3;
    ToolStripSeparator mSeparator4;
    ToolStripSeparator mSeparator5;

    // Debugging menu items
    GoToolStripMenuItem mStop;
    GoToolStripMenuItem mContinue;
    GoToolStripMenuItem mStepInto;
    GoToolStripMenuItem mStepOver;
    GoToolStripMenuItem mStepOut;

    // Automation values menu item
    GoToolStripMenuItem mOpenAutomationValues;

    // Ask Autopilot menu item
    GoToolStripMenuItem mAskAutopilot;
    /// <summary>
    /// Inserted directly under mAskAutopilot at the top of a menu.
    /// </summary>
    ToolStripSeparator mAskAutopilotSeparator;

    #endregion

    #endregion
  }
}
