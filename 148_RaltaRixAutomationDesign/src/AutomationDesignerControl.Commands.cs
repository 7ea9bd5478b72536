/*
 * Implements the designer's editing commands on the diagram view: turning blocks into
 * placeholders, adding entry, exit, label and jump blocks, clipboard cut/copy/paste, breakpoints,
 * undo/redo, block replacement, legacy unit-test migration and autopilot selection highlighting,
 * plus static helpers for building blocks, finding subgraphs and drawing text cursors. The add
 * commands convert a view point to a truncated document point, site a new component in the
 * automator's container, then hand it to AddComponentToDocument and clear the selection. Copy
 * writes an options dictionary holding the copied bounds ahead of the components, and Paste
 * depends on that order, reading index 0 as the dictionary before pasting the XML nodes.
 * GetAutopilotSelectionInfo and SetAutopilotSelectionBounds share mHighlightedBlocks and the
 * single overlay field.
 */
using Northwoods.Go;
using RaltaRix;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Xml;

namespace RaltaRix.Automation.Design
{
  public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService,
    RaltaRix.Design.IToolboxComponentCreator, IAutomationToolboxBridge
  {
    /// <summary>
    /// Converts a selected connection block to a placeholder, retaining connections and the configured instance name.
    /// </summary>
    /// <param name="block">The selected connection block.</param>
    /// <exception cref="ArgumentNullException"><paramref name="block" /> is null.</exception>
    public void ConvertToPlaceholder(ConnectionBlock block)
    {
      // Host identity, display name, type name and the block's instance name are captured first
      // and written back after the id swap and default clearing, so the placeholder keeps the same
      // visible names.
      if (block == null)
        throw new ArgumentNullException(nameof (block));
      ComponentIdentity oldId = block.ConnectableHost.InstanceUniqueId;
      string displayName = block.ConnectableHost.DisplayName;
      string instanceTypeName = block.ConnectableHost.InstanceTypeName;
      string blockInstanceName = block.InstanceName;
      // A freshly generated identity replaces the old one, so the block no longer refers to the
      // original component identity.
      ComponentIdentity newId = ComponentIdentity.Generate("Placeholder");
      block.ConnectableHost.InstanceUniqueId = newId;
      block.ConnectableHost.IsNonInstantiatedPlaceholder = true;
      block.ConnectableHost.ClearControlBoundParameterDefaults();
      block.ConnectableHost.InstanceTypeName = instanceTypeName;
      block.ConnectableHost.DisplayName = displayName;
      block.InstanceName = blockInstanceName;
      // The document is given both the old and the new id so it can update whatever it keys by the
      // block's instance id.
      this.mDocument.UpdateBlockInstanceId(block, oldId, newId);
      // For custom blocks, edited body fittings whose edited type carries
      // ControlBoundParameterAttribute (inherited included) are reset; the filtered list is
      // materialized first so resetting fittings does not change the sequence being enumerated.
      if (block is CustomConnectionBlock customConnectionBlock)
      {
        foreach (EditableFittingBlock editableFittingBlock in customConnectionBlock.BodyFittings.OfType<EditableFittingBlock>().Where<EditableFittingBlock>(f =>
        {
          if (!f.Edited)
            return false;
          Type typeToEdit = f.TypeToEdit;
          return typeToEdit != null && typeToEdit.IsDefined(typeof (ControlBoundParameterAttribute), true);
        }).ToList<EditableFittingBlock>())
          editableFittingBlock.ResetChanges();
      }
      // Resync runs last so the block reflects every host and fitting change made above.
      block.Resync();
    }

    /// <summary>Creates and adds a new entry-point block on the document.</summary>
    /// <param name="location">Canvas location (view coordinates) where the block will be placed.</param>
    /// <returns>The added <see cref="T:RaltaRix.Automation.Design.ConnectionBlocks.EntryPointBlock" /> or null if it could not be created.</returns>
    public EntryPointBlock AddEntryPoint(Point location)
    {
      // The view point becomes a document point truncated to whole numbers, e.g. a document point
      // of (120.7, 45.2) becomes (120, 45).
      Point docPoint = Point.Truncate(this.ConvertViewToDoc(location));
      // The addition runs in one designer transaction; on any exception the catch cancels it and
      // nulls the variable so the finally block does not commit it, and null is returned.
      DesignerTransaction transaction = this.mDesignerHost.CreateTransaction("Add Entry Point");
      try
      {
        EntryPoint component = new EntryPoint();
        // The component is sited with an empty name in the automator's container, giving it the
        // automator's service container before it reaches the document.
        component.Site = new ComponentSite(component, string.Empty, ((IDesignComponent) this.mAutomator).ServiceContainer, this.mAutomator.Container);
        // The entry point is added with an empty identity, while exit points and labels pass the
        // id read from the component.
        GoObject entryPoint = this.AddComponentToDocument(component, ComponentIdentity.Empty, typeof (EntryPoint), Array.Empty<MemberInfo>(), null, docPoint, fromObjectInspector: false);
        this.Selection.Clear();
        return entryPoint as EntryPointBlock;
      }
      catch
      {
        transaction.Cancel();
        transaction = null;
        return null;
      }
      finally
      {
        transaction?.Commit();
      }
    }

    /// <summary>Creates and adds a new exit-point block on the document.</summary>
    /// <param name="location">Canvas location (view coordinates) where the block will be placed.</param>
    /// <param name="name">Optional display name to set on the created exit point.</param>
    /// <returns>The added <see cref="T:RaltaRix.Automation.Design.ConnectionBlocks.ExitPointBlock" /> or null if it could not be created.</returns>
    public ExitPointBlock AddExitPoint(Point location, string name = null)
    {
      Point docPoint = Point.Truncate(this.ConvertViewToDoc(location));
      DesignerTransaction transaction = this.mDesignerHost.CreateTransaction("Add Exit Point");
      try
      {
        ExitPoint component = new ExitPoint();
        component.Site = new ComponentSite(component, string.Empty, ((IDesignComponent) this.mAutomator).ServiceContainer, this.mAutomator.Container);
        // The unique id is read through ExtendedProperty after siting and passed to the document
        // with the component.
        ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(component);
        ExitPointBlock exitPointBlock = this.AddComponentToDocument(component, uniqueId, typeof (ExitPoint), Array.Empty<MemberInfo>(), null, docPoint, fromObjectInspector: false) as ExitPointBlock;
        // The name is applied after the block exists; a null, empty or whitespace name keeps the
        // default display name.
        if (!string.IsNullOrWhiteSpace(name))
          component.DisplayName = name;
        this.Selection.Clear();
        return exitPointBlock;
      }
      catch
      {
        transaction.Cancel();
        transaction = null;
        return null;
      }
      finally
      {
        transaction?.Commit();
      }
    }

    /// <summary>Gets the entry-point component for the current document.</summary>
    /// <returns>The <see cref="T:RaltaRix.Automation.Design.EntryPoint" /> for the automation, or null if not present.</returns>
    public EntryPoint GetEntryPoint() => this.mAutomator.GetEntryPoint();

    /// <summary>Gets all exit-point components for the current document.</summary>
    /// <returns>A collection of <see cref="T:RaltaRix.Automation.Design.ExitPoint" /> instances.</returns>
    public ICollection<ExitPoint> GetExitPoints() => this.mAutomator.GetExitPoints();

    /// <summary>Creates and adds a new label host on the document.</summary>
    /// <param name="location">Canvas location (view coordinates) where the label host will be placed.</param>
    /// <param name="labelName">Optional initial name for the label; if empty, the block will enter rename mode.</param>
    /// <returns>The added <see cref="T:Northwoods.Go.GoObject" /> representing the label block, or null on failure.</returns>
    public GoObject AddLabelHost(Point location, string labelName = "")
    {
      Point docPoint = Point.Truncate(this.ConvertViewToDoc(location));
      // No designer transaction wraps this addition, so failures from AddComponentToDocument reach
      // the caller instead of returning null.
      LabelHost component = new LabelHost();
      component.Site = new ComponentSite(component, string.Empty, ((IDesignComponent) this.mAutomator).ServiceContainer, this.mAutomator.Container);
      // The label name is set before the component is added, so a non-blank name is in place when
      // the block is created.
      if (!string.IsNullOrWhiteSpace(labelName))
        component.LabelName = labelName;
      ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(component);
      GoObject labelHost = this.AddComponentToDocument(component, uniqueId, typeof (LabelHost), Array.Empty<MemberInfo>(), null, docPoint, fromObjectInspector: false);
      this.Selection.Clear();
      // A blank or whitespace name puts the new block straight into rename mode so the user types
      // one.
      if (labelHost is IConnectionBlock connectionBlock && string.IsNullOrWhiteSpace(labelName))
        connectionBlock.StartRenaming();
      return labelHost;
    }

    /// <summary>Creates and adds a jump block targeting the specified label component.</summary>
    /// <param name="labelId">The identity of the label instance to jump to.</param>
    /// <returns>The added <see cref="T:Northwoods.Go.GoObject" /> representing the jump block, or null on failure.</returns>
    public GoObject AddJump(ComponentIdentity labelId)
    {
      // Uses the point where the context menu last opened, in view coordinates, converted to a
      // truncated document point before delegating to the overload.
      return this.AddJump(labelId, Point.Truncate(this.ConvertViewToDoc(new Point(this.mMenuPopupPoint.X, this.mMenuPopupPoint.Y))));
    }

    /// <summary>Creates and adds a jump block at a specific document point targeting the specified label component.</summary>
    /// <param name="labelId">The identity of the label instance to jump to.</param>
    /// <param name="docPoint">The document (not view) point at which to insert the jump block.</param>
    /// <returns>The added <see cref="T:Northwoods.Go.GoObject" /> representing the jump block, or null on failure.</returns>
    public GoObject AddJump(ComponentIdentity labelId, Point docPoint)
    {
      JumpHost component = new JumpHost();
      component.Site = new ComponentSite(component, string.Empty, ((IDesignComponent) this.mAutomator).ServiceContainer, this.mAutomator.Container);
      // The label is resolved through the automator site's component index service; a missing
      // service, unknown id or missing go-to method throws before any block is added.
      IComponentIndexService service = ((IComponent) this.mAutomator).Site.GetService(typeof (IComponentIndexService)) as IComponentIndexService;
      if (service == null)
        throw new ServiceNotAvailableException(typeof (IComponentIndexService));
      IComponent instance = service.GetInstance(labelId);
      if (instance == null)
        throw new NullReferenceException("Could not find label by ID: " + labelId);
      // The label's dynamic method named by LabelHost.METHOD_NAME becomes the single member passed
      // to the new block.
      MethodInfo goToLabelMethod = RaltaRix.Reflection.Reflector.GetMethod(LabelHost.METHOD_NAME, instance);
      if (goToLabelMethod == null)
        throw new NullReferenceException("Could not find dyanmic 'GoToLabel()' method for label.");
      // The block is added with the label's identity and the LabelHost type rather than the
      // JumpHost's own, which points it at the target label.
      GoObject jump = this.AddComponentToDocument(component, labelId, typeof (LabelHost), new MemberInfo[1]
      {
        goToLabelMethod
      }, null, docPoint, fromObjectInspector: false);
      this.Selection.Clear();
      return jump;
    }

    /// <summary>
    /// Cuts the selected connection blocks from the document
    /// </summary>
    public void Cut()
    {
      // Deletion happens only when modification is allowed and Copy reports that data reached the
      // clipboard, so an empty selection deletes nothing.
      if (!this.CanModify() || !this.Copy())
        return;
      this.DeleteSelection(this.Selection);
    }

    /// <summary>
    /// Copies the selected connection blocks to the clipboard
    /// </summary>
    public bool Copy()
    {
      if (!this.CanModify())
        return false;
      bool copied = false;
      ICollection selectedComponents = this.GetSelectedComponents();
      // Collapsed subgraphs in the selection are expanded before serializing and remembered so the
      // loop at the end collapses them again, whether or not anything was copied.
      ArrayList expandedSubGraphs = new ArrayList();
      foreach (GoObject goObject in this.Selection)
      {
        if (goObject is GoSubGraph goSubGraph && !((GoObject) goSubGraph).IsExpanded)
        {
          ((GoGroup) goSubGraph).Expand();
          expandedSubGraphs.Add(goSubGraph);
        }
      }
      if (selectedComponents.Count > 0)
      {
        // Bounds start from the primary selection and widen to the union of all selected objects;
        // e.g. objects spanning x 10–50 and 30–90 give left 10 and right 90, a width of 80.
        float top = this.Selection.Primary.Top;
        float left = this.Selection.Primary.Left;
        float right = this.Selection.Primary.Right;
        float bottom = this.Selection.Primary.Bottom;
        foreach (GoObject goObject in this.Selection)
        {
          if (goObject.Top < top)
            top = goObject.Top;
          if (goObject.Left < left)
            left = goObject.Left;
          if (goObject.Right > right)
            right = goObject.Right;
          if (goObject.Bottom > bottom)
            bottom = goObject.Bottom;
        }
        IDesignerSerializationService service = this.mDesignerHost.GetService<IDesignerSerializationService>(true);
        // The root component's designer must implement ICopyPasteSerialization, since it is cast
        // directly.
        ICopyPasteSerialization designer = (ICopyPasteSerialization) this.mDesignerHost.GetDesigner(this.mDesignerHost.RootComponent);
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        // The union bounds go under COPIED_BOUNDS so Paste can place pasted blocks relative to the
        // original layout.
        dictionary.Add(COPIED_BOUNDS, new RectangleF(left, top, right - left, bottom - top));
        ArrayList objectsToSerialize = new ArrayList(selectedComponents);
        // The options object sits at index 0 ahead of the components; Paste treats index 0 as the
        // dictionary and removes it before handling the rest.
        objectsToSerialize.Insert(0, new DesignerSerializationOptions(false, false, true, dictionary));
        // Start and end copy-serialization bracket Serialize in try/finally, so copy mode ends
        // even if serialization throws.
        designer.StartCopySerialization();
        object data;
        try
        {
          data = service.Serialize(objectsToSerialize);
        }
        finally
        {
          designer.EndCopySerialization();
        }
        // Data is stored under the control's own format name; the false argument means it is not
        // kept on the clipboard after the application exits.
        Clipboard.SetDataObject(new DataObject(AutomationDesignerControl.COPY_PASTE_FORMAT, data), false);
        copied = true;
      }
      foreach (GoSubGraph goSubGraph in expandedSubGraphs)
        ((GoGroup) goSubGraph).Collapse();
      return copied;
    }

    /// <summary>
    /// Pastes connection blocks from the clipboard that were previously copied or cut
    /// </summary>
    public void Paste(Point location = default (Point))
    {
      if (!this.CanModify())
        return;
      // The whole paste sits inside the root designer's paste transaction, ended in finally,
      // including the early returns for missing clipboard data.
      ICopyPasteSerialization designer = (ICopyPasteSerialization) this.mDesignerHost.GetDesigner(this.mDesignerHost.RootComponent);
      designer.StartPasteTransaction();
      try
      {
        IDataObject dataObject = Clipboard.GetDataObject();
        if (dataObject == null || !dataObject.GetDataPresent(AutomationDesignerControl.COPY_PASTE_FORMAT))
          return;
        IDesignerSerializationService serializationService = this.mDesignerHost.GetService(typeof (IDesignerSerializationService)) as IDesignerSerializationService;
        if (serializationService == null)
          throw new ServiceNotAvailableException(typeof (IDesignerSerializationService));
        object data = dataObject.GetData(AutomationDesignerControl.COPY_PASTE_FORMAT);
        if (data == null)
          return;
        ArrayList deserialized = new ArrayList(serializationService.Deserialize(data));
        // The first deserialized element is the options dictionary written by Copy; a null there
        // ends the paste.
        Dictionary<string, object> dictionary = (Dictionary<string, object>) deserialized[0];
        if (dictionary == null)
          return;
        deserialized.RemoveAt(0);
        RectangleF copiedBounds = (RectangleF) dictionary[COPIED_BOUNDS];
        List<XmlNode> serializationData = new List<XmlNode>(deserialized.Count);
        // Only XmlNode items are passed on; any other deserialized items are dropped.
        foreach (object item in deserialized)
        {
          if (item is XmlNode xmlNode)
            serializationData.Add(xmlNode);
        }
        // A non-empty location moves the copied top-left to that location plus the document extent
        // origin; e.g. location (200,100), copied left/top (50,40) and origin (0,0) give offsets
        // 150 and 60. An empty location, including the default (0,0), uses the copied-bounds
        // overload.
        if (!location.IsEmpty)
        {
          float offsetX = location.X - copiedBounds.Left + this.DocExtent.X;
          float offsetY = location.Y - copiedBounds.Top + this.DocExtent.Y;
          this.Paste(serializationData, offsetX, offsetY);
        }
        else
          this.Paste(serializationData, copiedBounds);
      }
      finally
      {
        designer.EndPasteTransaction();
      }
    }

    /// <summary>
    /// Can a breakpoint be toggled for the user-selected object?
    /// </summary>
    /// <returns>true if the user's selection meets the criteria expected; false otherwise</returns>
    public bool CanToggleBreakpoint()
    {
      // Only a link as primary selection qualifies; a null selection service yields false.
      return this.mSelectionService?.PrimarySelection is AutomationLink;
    }

    /// <summary>
    /// Toggle whether a breakpoint is defined on the selected link on the design surface.
    /// </summary>
    public void ToggleBreakpoint()
    {
      // The breakpoint service is required and a missing one throws before the selection is even
      // checked.
      IBreakpointService service = ((IDesignComponent) this.mAutomator).ServiceContainer.GetService(typeof (IBreakpointService)) as IBreakpointService;
      if (service == null)
        throw new ServiceNotAvailableException(typeof (IBreakpointService));
      if (this.mSelectionService == null || !(this.mSelectionService.PrimarySelection is AutomationLink primarySelection))
        return;
      // Breakpoints are keyed by the automator's unique id together with the selected link's part
      // id.
      service.ToggleBreakpoint(this.AutomationDocument.Automator.UniqueId, primarySelection.PartID);
    }

    /// <summary>
    /// Clear all statement breakpoints
    /// </summary>
    public void ClearBreakpoints()
    {
      // The user must confirm first; declining returns without looking up the service.
      if (!this.mMessageService.ShowMessageConfirmation($"Do you want to delete all '{this.AutomationDocument.Automator.Name}' breakpoints?"))
        return;
      IBreakpointService service = ((IDesignComponent) this.mAutomator).ServiceContainer.GetService(typeof (IBreakpointService)) as IBreakpointService;
      if (service == null)
        throw new ServiceNotAvailableException(typeof (IBreakpointService));
      service.RemoveBreakpoints(this.AutomationDocument.Automator.UniqueId);
    }

    /// <summary>
    /// Reverts the most recent action
    /// </summary>
    public override void Undo() => this.mUndoEngineService.Undo();

    /// <summary>
    /// Reapplies the most recently undone action
    /// </summary>
    public override void Redo() => this.mUndoEngineService.Redo();

    /// <summary>
    /// Swaps a connection block to a new block of the same kind, retaining the connected blocks in place of the replaced block.
    /// </summary>
    /// <param name="block">The block to replace.</param>
    public void ReplaceBlock(ConnectionBlock block)
    {
      if (block == null)
        throw new ArgumentNullException(nameof (block));
      bool isControlBlock;
      // Besides gating the command, CanReplaceBlock reports whether the block is bound to a
      // component instance, which chooses between member selection and overload selection.
      if (!this.CanReplaceBlock(block, out isControlBlock))
        return;
      ConnectableHost connectableHost = block.ConnectableHost;
      if (isControlBlock)
      {
        ComponentIdentity instanceUniqueId = connectableHost.InstanceUniqueId;
        object instance = this.mCompIndexService.GetInstance(instanceUniqueId);
        string displayName;
        // The prompt's name comes from the placeholder's stored display name, else from the
        // resolved component's hierarchy display name, else from the index service's stored name
        // when the instance is not an IComponent.
        if (block.ConnectableHost.IsPlaceholder)
          displayName = block.ConnectableHost.DisplayName;
        else
          displayName = !(instance is IComponent component) ? this.mCompIndexService.GetName(instanceUniqueId) : HierarchyHelper.GetDisplayName(component);
        // The prompt opens at the block's top-right in screen coordinates: the document top-left
        // is converted to view then screen coordinates and shifted by the block width, e.g. screen
        // (300,200) and width 120 give (420,200).
        Point screenPoint = this.PointToScreen(this.ConvertDocToView(new PointF(Convert.ToInt32(block.Bounds.Left), Convert.ToInt32(block.Bounds.Top))));
        Point memberSelectPoint = new Point(Convert.ToInt32(screenPoint.X + block.Width), screenPoint.Y);
        // The resolved instance is passed when available, otherwise the host's instance type, so
        // placeholders without a live instance can still list members.
        MemberSelection memberSelection = this.mAutomationUIBridge.PromptUserForMemberSelect(instanceUniqueId, displayName, instance ?? connectableHost.InstanceType, connectableHost.MemberInfos, memberSelectPoint.X, memberSelectPoint.Y);
        IEnumerable<MemberInfo> selectedMembers = memberSelection?.SelectedMembers;
        // A cancelled prompt gives a null selection and leaves the block unchanged.
        if (selectedMembers == null)
          return;
        this.ReplaceConnectionBlock(block, selectedMembers.ToArray<MemberInfo>(), memberSelection.SubPropertyName, true);
      }
      else
      {
        // Non-instance blocks are offered every member sharing the current member's name; picking
        // nothing or the current member leaves the block unchanged.
        MethodBase method = this.mAutomationUIBridge.ShowMethodOverloadWindow(connectableHost.InstanceType.GetMember(connectableHost.MemberInfo.Name), connectableHost.MemberInfo);
        if (method == null || connectableHost.MemberInfo == method)
          return;
        this.ReplaceConnectionBlock(block, new MemberInfo[1]
        {
          method
        }, null, false);
      }
    }

    /// <summary>
    /// Identify any ConnectionBlocks (TestFailed, TestSuccessful) in the unit test and updates the automation to accommodate the use of the new unit testing blocks.
    /// </summary>
    public bool UpdateLegacyUnitTest()
    {
      // Changes commit only after every legacy block is replaced; an exception cancels and
      // rethrows, and the transaction is disposed on every path.
      DesignerTransaction transaction = this.mDesignerHost.CreateTransaction("Update legacy unit test blocks.");
      try
      {
        EntryPoint entryPoint = this.mAutomator.GetEntryPoint();
        // No entry point, or UnitTest already off, counts as success and returns true without
        // committing anything.
        if (entryPoint == null || !entryPoint.UnitTest)
          return true;
        // Legacy blocks are found by the full name of their instance type; blocks with no instance
        // type are skipped.
        List<IConnectionBlock> legacyTestBlocks = this.GetBlocks().Where<IConnectionBlock>(b =>
        {
          Type instanceType = b.ConnectableHost.InstanceType;
          if (instanceType == null)
            return false;
          string fullName = instanceType.FullName;
          return fullName == "RaltaRix.UnitTesting.TestFailed" || fullName == "RaltaRix.UnitTesting.TestSuccessful";
        }).ToList<IConnectionBlock>();
        // UnitTest set but no legacy blocks is traced as an error and returns false.
        if (!legacyTestBlocks.Any<IConnectionBlock>())
        {
          Diagnostic.TraceError(TraceCategory.UNIT_TESTING, "Update legacy unit test failed for the automation: " + this.Automator.Name + " : There are no 'TestFailed' or 'TestSuccessful' blocks in the automation");
          return false;
        }
        IConnectionBlock errorLabelBlock = null;
        IConnectionBlock exitLabelBlock = null;
        // The error and exit label blocks are created once through the ref parameters and then
        // shared by every replacement.
        this.CreateExitAndErrorFlow(ref errorLabelBlock, ref exitLabelBlock);
        foreach (IConnectionBlock oldBlock in legacyTestBlocks)
        {
          // TestFailed blocks are routed to the error label block and TestSuccessful blocks to the
          // exit label block.
          this.ReplaceLegacyTestBlocks(oldBlock, oldBlock.ConnectableHost.InstanceType?.FullName == "RaltaRix.UnitTesting.TestFailed" ? errorLabelBlock : exitLabelBlock);
        }
        // Clearing UnitTest marks the migration done inside the same transaction.
        entryPoint.UnitTest = false;
        transaction.Commit();
        return true;
      }
      catch
      {
        transaction.Cancel();
        throw;
      }
      finally
      {
        ((IDisposable) transaction)?.Dispose();
      }
    }

    /// <summary>
    /// Determines whether the specified connection block can be replaced.
    /// </summary>
    /// <param name="block">The block to evaluate.</param>
    /// <param name="isControlBlock">
    /// True if the block represents a control-bound instance; otherwise false.
    /// </param>
    /// <returns>True if replacement is allowed; otherwise false.</returns>
    public bool CanReplaceBlock(ConnectionBlock block, out bool isControlBlock)
    {
      // The out flag starts false so early false returns report a non-instance block; read-only
      // views and an active debugger refuse replacement.
      isControlBlock = false;
      if (this.IsReadOnly || this.IsDebuggerActive())
        return false;
      ConnectableHost connectableHost = block.ConnectableHost;
      if (connectableHost?.InstanceType == null)
      {
        Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Failed to get instance type of the selected block.");
        return false;
      }
      // A ReplaceableHostAttribute with Replaceable false vetoes replacement; a missing attribute
      // allows it.
      ReplaceableHostAttribute customAttribute = connectableHost.InstanceType.GetCustomAttribute<ReplaceableHostAttribute>();
      if (customAttribute != null && !customAttribute.Replaceable)
        return false;
      // Blocks without an instance identity must be a service type or a static member, and need
      // more than one member with the same name, because a single match leaves no alternative
      // overload to choose.
      if (connectableHost.InstanceUniqueId == ComponentIdentity.Empty)
      {
        Type serviceType;
        if (!ServiceTypeHelper.IsServiceType(connectableHost.InstanceType, out serviceType) && !connectableHost.IsStaticMember)
        {
          Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Failed to replace the selected block.");
          return false;
        }
        if (connectableHost.InstanceType.GetMember(connectableHost.MemberInfo.Name).Length == 1)
          return false;
      }
      else
      {
        // Instance-bound blocks count as control blocks: to-do methods are refused, placeholders
        // are accepted, and others need their instance still present in the component index.
        isControlBlock = true;
        if (connectableHost is ConnectableToDoMethod)
          return false;
        if (connectableHost.IsPlaceholder)
          return true;
        if (this.mCompIndexService.GetInstance(connectableHost.InstanceUniqueId) == null)
        {
          Diagnostic.TraceWarning(TraceCategory.AUTOMATION, "Failed to replace the selected block.");
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Add a flash selection overlay block to the automation document containing the specified bounds
    /// </summary>
    /// <param name="bounds">The bounds representing the selected connection blocks</param>
    public void SetAutopilotSelectionBounds(RectangleF bounds)
    {
      // Any previous overlay is removed first, so successive calls leave at most one overlay from
      // this method on the document.
      if (this.mAutopilotSelectionOverlay != null)
      {
        this.mDocument.Remove(this.mAutopilotSelectionOverlay);
        this.mAutopilotSelectionOverlay = null;
      }
      // Empty bounds unhighlight and forget every block recorded by GetAutopilotSelectionInfo;
      // non-empty bounds only swap the overlay and leave existing highlights in place.
      if (bounds == RectangleF.Empty)
      {
        if (this.mHighlightedBlocks.Count <= 0)
          return;
        this.mHighlightedBlocks.ForEach(b => b.Unhighlight());
        this.mHighlightedBlocks.Clear();
      }
      else
      {
        this.mAutopilotSelectionOverlay = new AutopilotSelectionOverlay(bounds, this.mAutomationThemeService.AutopilotSelectionOverlayColor);
        this.mDocument.Add(this.mAutopilotSelectionOverlay);
      }
    }

    /// <summary>
    /// Get information about the selected connection blocks including block count, read-only status, selection bounds location, and part GUIDs
    /// </summary>
    /// <returns>An instance of Torrovio.RaltaRix.Design.Models.AutopilotSelectionInfo representing the selection.</returns>
    public AutopilotSelectionInfo GetAutopilotSelectionInfo()
    {
      Point location = Point.Empty;
      IConnectionBlock[] selectedBlocks = this.Selection.OfType<IConnectionBlock>().ToArray<IConnectionBlock>();
      // Only selected connection blocks that are also GoObjects shape the bounds and layer order,
      // while the count and part ids cover every selected connection block.
      GoObject[] selectedObjects = selectedBlocks.OfType<GoObject>().ToArray<GoObject>();
      RectangleF bounds = RectangleF.Empty;
      if (selectedObjects.Length != 0)
      {
        // Bounds are the union of the objects' rectangles and the reported point is its
        // bottom-centre, e.g. left 100, right 300, bottom 250 gives document point (200,250)
        // before conversion to screen coordinates.
        float left = selectedObjects.Min<GoObject>(o => o.Bounds.Left);
        float top = selectedObjects.Min<GoObject>(o => o.Bounds.Top);
        float right = selectedObjects.Max<GoObject>(o => o.Bounds.Right);
        float bottom = selectedObjects.Max<GoObject>(o => o.Bounds.Bottom);
        bounds = RectangleF.FromLTRB(left, top, right, bottom);
        location = this.PointToScreen(this.ConvertDocToView(new PointF((float) (((double) left + (double) right) / 2.0), bottom)));
      }
      AutomationDocument document = this.AutomationDocument;
      // Change events stay suppressed while the overlay, layer order and highlights change, and
      // are re-enabled in finally even if a step throws.
      document.BeginSuppressChangeEvents();
      try
      {
        // Read-only views skip all visual changes but still return the selection info.
        if (!this.mIsReadOnly)
        {
          this.SetAutopilotSelectionBounds(bounds);
          Array.ForEach<GoObject>(selectedObjects, goObject => document.DefaultLayer.MoveAfter(null, goObject));
          foreach (IConnectionBlock connectionBlock in selectedBlocks)
          {
            connectionBlock.SetHighlight(HighlightType.Selected);
            // Each highlighted block is recorded so a later call with empty bounds can remove its
            // highlight.
            this.mHighlightedBlocks.Add(connectionBlock);
          }
        }
      }
      finally
      {
        document.EndSuppressChangeEvents();
      }
      return new AutopilotSelectionInfo()
      {
        IsReadOnly = this.mIsReadOnly,
        SelectedBlockCount = selectedBlocks.Length,
        ScreenPoint = location,
        SelectedBlockPartIds = selectedBlocks.Select<IConnectionBlock, int>(b => b.PartID).ToArray<int>()
      };
    }

    /// <summary>
    /// The block type is chosen by precedence: ConnectionBlockAttribute on the first member, then
    /// on the instance type when that type is not itself a connectable host, then on the host's own
    /// class. A dynamic member's non-empty BlockTypeName overrides the attribute and is resolved
    /// through ITypeResolutionService; with no type found, a plain ConnectionBlock is returned.
    /// </summary>
    public static IConnectionBlock CreateBlock(
      IConnectableHost connectableHost,
      IServiceProvider serviceProvider)
    {
      if (connectableHost == null)
        throw new ArgumentNullException(nameof (connectableHost));
      IConnectionBlock connectionBlock;
      ConnectionBlockAttribute attribute = null;
      if (connectableHost.MemberInfos?.Length > 0 && connectableHost.MemberInfos[0] != null)
        attribute = Attribute.GetCustomAttribute(connectableHost.MemberInfos[0], typeof (ConnectionBlockAttribute), true) as ConnectionBlockAttribute;
      if (!typeof (IConnectableHost).IsAssignableFrom(connectableHost.InstanceType) && attribute == null && connectableHost.InstanceType != null)
        attribute = HierarchyHelper.GetSingleAttribute(connectableHost.InstanceType, typeof (ConnectionBlockAttribute), true) as ConnectionBlockAttribute;
      if (attribute == null)
        attribute = HierarchyHelper.GetSingleAttribute(connectableHost.GetType(), typeof (ConnectionBlockAttribute), true) as ConnectionBlockAttribute;
      Type type = null;
      if (connectableHost.MemberInfos?.Length > 0 && connectableHost.MemberInfos[0] is RaltaRix.DynamicMembers.IDynamicMember)
      {
        string blockTypeName = ((RaltaRix.DynamicMembers.IDynamicMember) connectableHost.MemberInfos[0]).BlockTypeName;
        if (string.IsNullOrEmpty(blockTypeName))
        {
          if (attribute != null)
            type = attribute.BlockType;
        }
        else
        {
          ITypeResolutionService service = serviceProvider.GetService(typeof (ITypeResolutionService)) as ITypeResolutionService;
          if (service == null)
            throw new ServiceNotAvailableException(typeof (ITypeResolutionService));
          type = service.GetType(blockTypeName);
        }
      }
      else if (attribute != null)
        type = attribute.BlockType;
      if (type != null)
      {
        // The chosen type needs a public parameterless constructor and must be both an
        // IConnectionBlock and a GoObject, otherwise an exception is thrown.
        object instance = Activator.CreateInstance(type);
        if (!(instance is IConnectionBlock))
          throw new InvalidCastException("Connection block does not implement IConnectionBlock.");
        if (!(instance is GoObject))
          throw new InvalidCastException("Connection block does not implement IConnectionBlock.");
        connectionBlock = (IConnectionBlock) instance;
        // Attribute name settings apply only to renameable blocks: a non-empty default name is
        // copied, and CanEditName is set only when the attribute allows editing, so false keeps
        // the block's own setting.
        if (connectionBlock is IChangeableNameBlock && attribute != null)
        {
          if (attribute.DefaultName != string.Empty)
            ((IChangeableNameBlock) connectionBlock).DefaultName = attribute.DefaultName;
          if (attribute.CanEditDisplayName)
            ((IChangeableNameBlock) connectionBlock).CanEditName = attribute.CanEditDisplayName;
        }
      }
      else
        connectionBlock = new ConnectionBlock();
      return connectionBlock;
    }

    /// <summary>
    /// Walks upward starting at the object's ParentNode and returns the first GoSubGraph met, or
    /// null when no ancestor is one.
    /// </summary>
    public static GoSubGraph GetSubGraph(GoObject goObject)
    {
      GoSubGraph subGraph = null;
      for (GoObject parent = goObject.ParentNode; parent != null; parent = parent.Parent)
      {
        subGraph = parent as GoSubGraph;
        if (subGraph != null)
          break;
      }
      return subGraph;
    }

    /// <summary>
    /// Text is measured on a 1x1 scratch bitmap, then drawn in a navy box with a black shadow
    /// offset 2 pixels and turned into a cursor; e.g. text measuring 60x14 gives a 70x16 bitmap.
    /// </summary>
    public static Cursor Cursor_FromText(string text, Font font)
    {
      int margin = 5;
      Graphics measureGraphics;
      Bitmap measureBitmap;
      SizeF sizeF;
      using (measureBitmap = new Bitmap(1, 1))
      {
        measureGraphics = Graphics.FromImage(measureBitmap);
        sizeF = measureGraphics.MeasureString(text, font);
        measureGraphics.Dispose();
      }
      Bitmap cursorBitmap = new Bitmap((int) sizeF.Width + 2 * margin, (int) sizeF.Height + 2);
      Graphics cursorGraphics = Graphics.FromImage(cursorBitmap);
      cursorGraphics.FillRectangle(Brushes.Black, 2, 2, cursorBitmap.Width - 2, cursorBitmap.Height - 2);
      cursorGraphics.FillRectangle(Brushes.Navy, 0, 0, cursorBitmap.Width - 2, cursorBitmap.Height - 2);
      cursorGraphics.DrawString(text, font, Brushes.AliceBlue, margin, 0.0f);
      cursorGraphics.Dispose();
      return new Cursor(cursorBitmap.GetHicon());
    }

    /// <summary>
    /// Releasing Ctrl restores the default cursor while a linking port is pending and ends
    /// Ctrl-panning, stopping auto-scroll only if the left button is still held; the base handler
    /// always runs afterwards.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
      if (e.KeyCode == Keys.ControlKey)
      {
        if (this.mLinkingPort != null)
          this.Cursor = Cursors.Default;
        if (this.mPanningActivated)
        {
          this.mPanningActivated = false;
          if (Control.MouseButtons == MouseButtons.Left)
            this.StopAutoScroll();
        }
      }
      base.OnKeyUp(e);
    }

    /// <summary>
    /// Entering the control enables both of the control's scroll bars.
    /// </summary>
    private void AutomationDesignerControl_MouseEnter(object sender, EventArgs e)
    {
      this.mNewHScrollBar.IsEnabled = true;
      this.mNewVScrollBar.IsEnabled = true;
    }
  }
}
