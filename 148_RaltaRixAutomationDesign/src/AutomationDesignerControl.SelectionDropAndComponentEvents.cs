/*
 * Builds the clipboard payload for the designer view's current selection, and handles drops onto
 * the view, a link or a block. It also keeps connection blocks in step with component removal,
 * renaming and asset replacement. Copying first expands collapsed selected subgraphs and flattens
 * the selection. Blocks are then grouped by connectable host, and links, subgraphs and comments
 * are packed as XML helper entries. Drops are routed by drag data format (toolbox item, object
 * explorer item, recording assistant steps), and drag-over on a block previews an instance
 * replacement through the shared mShadowReplacingBlock field. The removal handler shares
 * mUndoTransaction with other operations and opens its own transaction only when none is active.
 */
using Northwoods.Go;
using Northwoods.Go.Layout;
using RaltaRix;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace RaltaRix.Automation.Design;

public partial class AutomationDesignerControl : GoView, IAutomationView, Services.IAutomationDesigner, IConnectionService, RaltaRix.Design.IToolboxComponentCreator, Torrovio.RaltaRix.Design.IAutomationToolboxBridge
{
  /// <summary>
  /// Result mixes CopiedBlock records (one per distinct host), AutomationSerializationHelper
  /// entries tagged "Comment", "Links" and "SubGraph", and plain GoObjects for anything else; only
  /// objects whose CanCopy returns true contribute.
  /// </summary>
  internal ICollection GetSelectedComponents()
  {
    ArrayList connectionBlocks = new();
    ArrayList hosts = new();
    ArrayList linkablesToExport = new();
    ArrayList rootLinks = new();
    ArrayList subGraphs = new();
    ArrayList objectsToCopy = new();
    // Keyed by host so that several blocks for the same host share one record; e.g. two blocks on
    // host H give one CopiedBlock with two Blocks, and H enters hosts and connectionBlocks once.
    Dictionary<IConnectableHost, AutomationDesignerControl.CopiedBlock> copiedBlockFromHost = new();
    // Only subgraphs expanded here are collapsed again before serialization, so subgraphs the user
    // had already expanded stay expanded.
    ArrayList temporarilyExpandedSubGraphs = new();

    // First make sure any selected subgraphs are expanded before copying their contents
    foreach (GoObject selectedObj in (GoCollection)Selection)
    {
      if (selectedObj is GoSubGraph selectedSubGraph && !selectedSubGraph.IsExpanded)
      {
        selectedSubGraph.Expand();
        temporarilyExpandedSubGraphs.Add(selectedSubGraph);
      }
    }

    // Items inside a selected subgraph appear once in the flattened list even when they were also
    // selected directly.
    ICollection flattenedSelection = FlattenSelection(Selection);

    foreach (GoObject selObj in flattenedSelection)
    {
      if (selObj.CanCopy())
      {
        if (selObj is IConnectionBlock connectionBlock)
        {
          // Only the first block seen for a host creates a record and enters connectionBlocks;
          // later blocks for that host are only appended to the existing record's Blocks.
          if (copiedBlockFromHost.ContainsKey(connectionBlock.ConnectableHost))
          {
            if (copiedBlockFromHost.TryGetValue(connectionBlock.ConnectableHost, out AutomationDesignerControl.CopiedBlock existingBlockCopyInfo))
            {
              existingBlockCopyInfo.Blocks.Add(connectionBlock);
            }
          }
          else
          {
            AutomationDesignerControl.CopiedBlock copiedBlock = new();
            copiedBlock.Blocks.Add(connectionBlock);
            copiedBlock.ConnectableHost = connectionBlock.ConnectableHost;
            // True when the host's instance id equals the host's own unique id extended property.
            copiedBlock.HostPointsToItself = connectionBlock.ConnectableHost.InstanceUniqueId == ExtendedProperty.GetUniqueId(connectionBlock.ConnectableHost);

            copiedBlock.OriginalConnectableHostId = ExtendedProperty.GetUniqueId(connectionBlock.ConnectableHost);
            hosts.Add(connectionBlock.ConnectableHost);
            connectionBlocks.Add(connectionBlock);

            // HostedInstance is captured only when the host has a base instance, does not point to
            // itself, and its instance type carries CopyWithHostAttribute with Copy set; otherwise
            // it keeps its default.
            if (ConnectableHost.GetBaseInstance(connectionBlock.ConnectableHost, null) != null && !copiedBlock.HostPointsToItself)
            {
              if (connectionBlock.ConnectableHost.InstanceType != null)
              {
                if (HierarchyHelper.GetSingleAttribute(connectionBlock.ConnectableHost.InstanceType, typeof(CopyWithHostAttribute), true) is CopyWithHostAttribute copyWithHostAttribute && copyWithHostAttribute.Copy)
                {
                  copiedBlock.HostedInstance = connectionBlock.ConnectableHost.GetInstance(null);
                }
              }
            }

            objectsToCopy.Add(copiedBlock);
            copiedBlockFromHost.Add(connectionBlock.ConnectableHost, copiedBlock);
          }

        }
        else if (selObj is AutomationLink link)
        {
          // Selected links are not copied as objects; they are exported below only if both ends
          // belong to copied hosts.
          rootLinks.Add(link);
        }
        else if (selObj is GoSubGraph)
        {
          subGraphs.Add(selObj);
        }
        else if (selObj is GoBalloon)
        {
          // The comment is serialized under a throwaway root, so the helper's Xml is the markup of
          // the Comments element alone.
          AutomationSerializationHelper helper = new("Comment");

          XmlDocument doc = new();
          XmlElement rootCommentsElement = doc.CreateElement("root");
          XmlElement commentsElement = doc.CreateElement("Comments");
          rootCommentsElement.AppendChild((XmlNode)commentsElement);
          mDocument.SerializeComment(selObj as GoBalloon, rootCommentsElement, doc);
          helper.Xml = rootCommentsElement.InnerXml;
          objectsToCopy.Add(helper);
        }
        else
        {
          objectsToCopy.Add(selObj);
        }
      }
    }

    // A selected link survives only when both port hosts are copied; e.g. a link from copied block
    // A to uncopied block B is dropped.
    foreach (AutomationLink autoLink in rootLinks)
    {
      if (hosts.Contains(autoLink.TargetPort.ConnectableHost) && hosts.Contains(autoLink.SourcePort.ConnectableHost))
      {
        linkablesToExport.Add(autoLink);
      }
    }

    // Also exports unselected links: each source link of a first-per-host block whose FromNode's
    // parent node is one of those blocks. Every source link is cast to AutomationLink, so other
    // link types throw here.
    foreach (GoNode hostNode in connectionBlocks)
    {
      foreach (IGoLink link in hostNode.SourceLinks)
      {
        AutomationLink autoLink = (AutomationLink)link;
        if (!objectsToCopy.Contains(autoLink))
        {
          GoObject parentNode = ((GoObject)(GoNode)autoLink.FromNode).ParentNode;
          if (connectionBlocks.Contains(parentNode))
          {
            // Prevents a link that was already added from the selection from being serialized
            // twice.
            if (!linkablesToExport.Contains(autoLink))
            {
              linkablesToExport.Add(autoLink);
            }
          }
        }
      }
    }

    // All exported links go into one "Links" helper; its Xml is the Links element holding one
    // "Link" child per link.
    if (linkablesToExport.Count > 0)
    {
      XmlDocument exportedLinksDocument = new();
      XmlElement exportedLinksElement = exportedLinksDocument.CreateElement("RootLinks");
      XmlElement linksContainerElement = exportedLinksDocument.CreateElement("Links");
      exportedLinksElement.AppendChild((XmlNode)linksContainerElement);
      foreach (AutomationLink autoLink in linkablesToExport)
      {
        XmlElement linkElement = autoLink.Serialize(exportedLinksDocument, "Link", mAutomator.ServiceContainer);
        linksContainerElement.AppendChild((XmlNode)linkElement);
      }
      AutomationSerializationHelper helper = new("Links");
      helper.Xml = exportedLinksElement.InnerXml;
      objectsToCopy.Add(helper);
    }

    if (subGraphs.Count > 0)
    {
      XmlDocument exportedSubGraphsDocument = new();
      XmlElement exportedSubGraphsElement = exportedSubGraphsDocument.CreateElement("SubGraphs");
      foreach (Group subGraph in subGraphs)
      {
        // Collapses before serializing so the subgraph is written, and left on screen, in the
        // collapsed state the user had.
        if (temporarilyExpandedSubGraphs.Contains(subGraph))
        {
          subGraph.Collapse();
        }

        mDocument.SerializeSubGraph((GoSubGraph)subGraph, null, exportedSubGraphsElement, exportedSubGraphsDocument, (IServiceProvider)mAutomator.ServiceContainer, true);
      }

      AutomationSerializationHelper helper = new("SubGraph");

      helper.Xml = exportedSubGraphsElement.InnerXml;
      objectsToCopy.Add(helper);
    }
    return objectsToCopy;
  }

  /// <summary>
  /// Remaps part ids of the duplicated subgraphs.
  /// </summary>
  private void FixupSubGraphPartIds(System.Xml.XmlNode subGraphElement, Hashtable newPartIdFromOldPartId)
  {
    // Nested SubGraph elements are handled first, so their new ids are in the map before this
    // element's Children entries are rewritten.
    XmlNodeList subGraphElements = subGraphElement.SelectNodes("SubGraph");

    foreach (XmlNode innerSubGraphElement in subGraphElements)
    {
      this.FixupSubGraphPartIds(innerSubGraphElement, newPartIdFromOldPartId);
    }

    XmlAttribute partIdNode = subGraphElement.Attributes["PartID"];
    if (partIdNode != null)
    {
      // Each PartID gets a fresh id from the document and the old-to-new pair is recorded;
      // Hashtable.Add throws if the same old id is met twice.
      int oldPartId = Convert.ToInt32(partIdNode.Value);
      int newPartId = mDocument.GetNextPartID();
      newPartIdFromOldPartId.Add(oldPartId, newPartId);
      partIdNode.Value = newPartId.ToString();
    }

    XmlElement children = (XmlElement)subGraphElement.SelectSingleNode("Children");

    if (children != null)
    {
      // Every member's old PartID must already be in the map, whether added by the recursion above
      // or by the caller; e.g. an inner subgraph remapped 5→42 turns a Children entry with PartID
      // 5 into 42. An id missing from the map gives null, and the int cast throws.
      foreach (XmlElement member in children.ChildNodes)
      {
        XmlAttribute memberPartId = member.Attributes["PartID"];
        int oldPartId = XmlConvert.ToInt16(memberPartId.Value);
        int newPartId = (int)newPartIdFromOldPartId[oldPartId];
        memberPartId.Value = newPartId.ToString();
      }
    }
  }

  /// <summary>
  /// Returns null for any type other than TypeProxy. callbackInfo[0] must be a Type; it is resolved
  /// by assembly-qualified name through the type resolution service, then mapped by
  /// GetReferencedType before being wrapped.
  /// </summary>
  private IComponent CreateComp(Type type, object[] callbackInfo)
  {
    if (type != typeof(TypeProxy))
    {
      return null;
    }

    Type typeProxy = (Type)callbackInfo[0];
    Type referencedType = mTypeResolutionService.GetType(typeProxy.AssemblyQualifiedName);
    referencedType = TypeHelper.GetReferencedType(referencedType);

    return new TypeProxy(referencedType);
  }

  /// <summary>
  /// Order matters: invalid characters are stripped before ValidateName, so removed characters
  /// cannot fail validation, and the unique name is created against the automator's site container.
  /// Throws when the naming service is unavailable.
  /// </summary>
  private string GetValidName(string baseName)
  {
    Torrovio.RaltaRix.Services.INamingService? service = this.mAutomator.ServiceContainer.GetService<Torrovio.RaltaRix.Services.INamingService>(true);
    if (service == null)
    {
      throw new ServiceNotAvailableException(typeof(Torrovio.RaltaRix.Services.INamingService));
    }

    baseName = service.StripInvalidChars(baseName);

    service.ValidateName(baseName);

    return service.CreateName(mAutomator.Site.Container, baseName);
  }

  private void CompTaskService_TransactionCompleted(object sender, ComponentTransactionTaskEventArgs args)
  {
  }

  /// <summary>
  /// Does nothing while an asset cleanup is running.
  /// </summary>
  private void CompIndexService_ComponentRemoved(object sender, ComponentIdDictionaryEventArgs e)
  {
    if (mAssetReplacementStatusService.CleaningUpAsset)
      return;

    bool createdTransaction = false;
    if (mUndoTransaction == null)
    {
      // If the transaction was already defined, then we are probably already in the middle of an
      // adjust translation, test delete, etc; don't create another transaction.
      this.mUndoTransaction = this.mDesignerHost.CreateTransaction("Remove component");
      createdTransaction = true;
    }

    // If this call opened the transaction, an exception cancels it and clears the field, so the
    // finally block's null check skips the commit; on success the finally block commits and clears
    // it.
    try
    {
      // A removed component whose parent is this automator counts as deleted by the user, and its
      // blocks are removed; otherwise the component lives elsewhere, and its blocks are only
      // resynced.
      bool userDeleted = e.ComponentId.ParentId == ((IDesignComponent)this.mAutomator).UniqueId;
      var blocks = new System.Collections.Generic.List<IConnectionBlock>();

      // Blocks are looked up by connectable host id; design components are matched only when they
      // appear among the automator's dependencies, and other components are matched by connectable
      // id.
      if (typeof(IConnectableHost).IsAssignableFrom(e.ComponentType))
      {
        blocks.AddRange(this.mDocument.GetBlocksForConnectableHostId(e.ComponentId));
      }
      if (typeof(IDesignComponent).IsAssignableFrom(e.ComponentType))
      {
        if (this.Automator.ComponentInfo.Dependencies.Any<DesignComponentDependency>(
          new Func<DesignComponentDependency, bool>(d => e.ComponentId.Equals(d.Id))))
        {
          blocks.AddRange(this.mDocument.GetBlocksForDesignComponentId(e.ComponentId));
        }
      }
      else
      {
        blocks.AddRange(this.mDocument.GetBlocksForConnectableId(e.ComponentId));
      }

      System.Collections.Generic.List<GoObject> blocksToRemove = new();
      foreach (var block in blocks)
      {
        if (userDeleted)
        {
          // Sibling blocks that delete their siblings are collected and removed after the loop;
          // other blocks are removed at once, but not while an undo is in progress.
          if (block is ISiblingBlock siblingBlock && siblingBlock.DeleteSiblingsOnRemove)
          {
            blocksToRemove.Add((GoObject)block);
          }
          else if (!this.mUndoEngineService.UndoInProgress)
          {
            this.mDocument.Remove(block as GoObject);
          }
        }
        else
          block.Resync();
      }

      foreach (var obj in blocksToRemove)
      {
        this.mDocument.Remove(obj);
      }
    }
    catch
    {
      if (createdTransaction)
      {
        this.mUndoTransaction.Cancel();
        this.mUndoTransaction = null;
      }
      throw;
    }
    finally
    {
      if (createdTransaction && this.mUndoTransaction != null)
      {
        this.mUndoTransaction.Commit();
        this.mUndoTransaction = null;
      }
    }
  }

  private void CompChangeService_ComponentRename(
    object sender,
    ComponentRenameEventArgs e)
  {
    // A rename resyncs whatever represents the renamed component.
    this.ResyncComponent(e.Component);
  }

  /// <summary>
  /// Resyncs every connection block in the document, descending into nested collections.
  /// </summary>
  public void Resync() => this.Resync((IGoCollection)this.mDocument);

  /// <summary>
  /// Resync the connection blocks where a component was asset replaced
  /// </summary>
  private void AssetReplacementStatusService_AssetReplaced(object sender, Torrovio.RaltaRix.Design.AssetReplacedEventArgs e)
  {
    // An asset with no manifest id is ignored.
    var manifestId = this.mAssetManager.GetAssetInfo(e.Path)?.ManifestId;
    if (string.IsNullOrWhiteSpace(manifestId))
      return;

    var assetId = new ComponentIdentity(manifestId);
    // For a project asset, blocks for every dependency whose ProjectId matches are resynced;
    // otherwise only blocks for the single dependency whose Id equals the asset id.
    if (this.mAssetManager.IsProjectAsset(e.Path))
    {
      foreach (var dependency in this.Automator.ComponentInfo.Dependencies.Where(d => d.ProjectId == assetId))
      {
        foreach (var block in this.mDocument.GetBlocksForDesignComponentId(dependency.Id))
        {
          block.Resync();
        }
      }
    }
    else
    {
      DesignComponentDependency dependency = this.Automator.ComponentInfo.Dependencies.FirstOrDefault(d => d.Id == assetId);
      if (dependency != null)
      {
        foreach (var block in this.mDocument.GetBlocksForDesignComponentId(dependency.Id))
        {
          block.Resync();
        }
      }
    }
  }

  /// <summary>
  /// Connection blocks are resynced but not descended into; other collections, such as groups, are
  /// walked recursively.
  /// </summary>
  private void Resync(IGoCollection objects)
  {
    foreach (GoObject goObject in objects)
    {
      if (goObject is IConnectionBlock connectionBlock)
        connectionBlock.Resync();
      else if (goObject is IGoCollection goCollection)
        this.Resync(goCollection);
    }
  }

  /// <summary>
  /// Prefers the toolbox item's "MemberInfos" property. When it is absent or empty, falls back to
  /// the instance type's inherited StartingMemberAttribute, read through
  /// DefaultConnectableMemberAttribute. Never returns null; an empty array means no member.
  /// </summary>
  private MemberInfo[] GetMemberInfo(ToolboxItem toolboxItem, object instance)
  {
    MemberInfo[] memberInfo = null;

    if (toolboxItem.Properties.Contains("MemberInfos"))
    {
      memberInfo = toolboxItem.Properties[("MemberInfos")] as MemberInfo[];
    }

    if (memberInfo == null || memberInfo.Length == 0)
    {
      // A toolboxItem doesn't hold member information, look for a StartingMemberAttribute.
      StartingMemberAttribute? startingMember = instance.GetType().GetCustomAttribute<RaltaRix.Design.StartingMemberAttribute>(true);
      if (startingMember != null)
      {
        memberInfo = RaltaRix.Reflection.Reflector.GetMember(((RaltaRix.Design.DefaultConnectableMemberAttribute)startingMember).MemberName, ((RaltaRix.Design.DefaultConnectableMemberAttribute)startingMember).MemberType, instance);
      }
    }

    return memberInfo ?? Array.Empty<MemberInfo>();
  }

  private IComponent CreateComponentInGlobalContainer(ToolboxItem toolboxItem, System.Drawing.PointF docPoint)
  {
    // When the bridge returns no component, a warning is traced and null is returned without
    // touching the document.
    IComponent? instance = this.mAutomationUIBridge.CreateComponentInGlobalContainer(this.mAutomator.Id, toolboxItem);
    if (instance == null)
    {
      RaltaRix.Diagnostics.Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.AUTOMATION, $"Add to Global Container did not return any components: {toolboxItem}");
      return null;
    }

    MemberInfo[]? memberInfos = GetMemberInfo(toolboxItem, instance);
    ComponentIdentity uniqueIdForInstance = (ComponentIdentity)ExtendedProperty.GetValue(instance, ExtendedProperty.UniqueId, ComponentIdentity.Empty);
    GoObject? goObjectForComponent = null;

    // The block is added through the UI service's Invoke, and the closure hands the created
    // GoObject back to this method.
    this.mUIService.Invoke(new Action(() =>
    {
      goObjectForComponent = this.AddComponentToDocument(instance, uniqueIdForInstance, instance.GetType(), memberInfos, null, System.Drawing.Point.Truncate(docPoint), false, true);
    }), null);

    // Snapping runs only with the Jump grid style, and any negative snapped coordinate is clamped
    // to zero; e.g. a snapped (-8, 24) becomes (0, 24).
    if (goObjectForComponent != null && this.GridSnapDrag == GoViewSnapStyle.Jump)
    {
      PointF newDocPoint = SnapPoint(docPoint, goObjectForComponent);

      // The block may have been dropped into a negative position which is not valid.
      // Correct this if so.
      {
        if (newDocPoint.X < 0)
          newDocPoint.X = 0;
      }

      {
        if (newDocPoint.Y < 0)
          newDocPoint.Y = 0;
      }

      goObjectForComponent.Position = newDocPoint;
    }
    this.mNotificationMessageBridge.ShowNotification($"{toolboxItem.DisplayName} was added to Globals.");

    // Returns the component, not its block, and the notification is shown even if no block was
    // created.
    return instance;
  }

  /// <summary>
  /// Formats are checked in order: toolbox item, object explorer item, then recording assistant;
  /// anything else throws ArgumentException.
  /// </summary>
  private IGoCollection? DropOnView(DragEventArgs e, System.Drawing.PointF docPoint)
  {
    object obj;

    if (e.Data.GetDataPresent("TORROVIO_TB_ITEM"))
    {
      string serializedStr = e.Data.GetData("TORROVIO_TB_ITEM") as string;
      var serializableToolboxItem = this.mSerializerService.Deserialize<RaltaRix.Design.SerializableToolboxItem>(serializedStr);
      ToolboxItem? toolboxItem = serializableToolboxItem.GetToolboxItem();
      if (toolboxItem == null)
        throw new ApplicationException("Unexpected ToolboxItem type.");
      // Copies the block title from the serialized item onto the live toolbox item before the
      // component is created from it.
      toolboxItem.Properties.Add(BLOCK_TITLE_PROPERTY, serializableToolboxItem.Properties[BLOCK_TITLE_PROPERTY]);
      obj = this.CreateComponentFromToolbox(toolboxItem, docPoint);
    }
    else if (e.Data.GetDataPresent("TORROVIO_OE_ITEM"))
    {
      string serializedStr = e.Data.GetData("TORROVIO_OE_ITEM") as string;
      obj = this.CreateComponentFromObjectExplorer(new ComponentIdentity(serializedStr), docPoint);
    }
    else
    {
      if (e.Data.GetDataPresent("TORROVIO_RECORDING_ASSISTANT"))
      {
        // Recorder drops can yield several blocks, so they are arranged and returned as a
        // collection right away.
        var goCollection = CreateComponentsFromRecorder(docPoint);
        this.ArrangeBlocks(false);
        return goCollection;
      }
      throw new ArgumentException("Unsupported data type.");
    }

    // Null means nothing was placed on the view; a bare IComponent that is not a GoObject also
    // gives null, and any other type throws.
    if (obj == null)
      return null;

    if (!(obj is GoObject))
    {
      if (obj is IComponent)
        return null;
      throw new ApplicationException("Error: instance is not of type GoObject/IComponent");
    }

    return new GoCollection() { (GoObject)obj };
  }

  /// <summary>
  /// Moves the recorder's selected steps into this automation and trims the run's ends; e.g.
  /// [Entry, A, B, Exit] becomes [A, B], with Entry's out links and Exit's in links cleared.
  /// </summary>
  private System.Collections.Generic.ICollection<IConnectionBlock> DropRecorderStepsToAutomation()
  {
    var blocks = this.mAutomationRecorderBridge.MoveSelectedStepsToAutomation(this.AutomationId).ToList();
    var firstBlock = blocks.FirstOrDefault();
    if (firstBlock != null)
    {
      if (firstBlock is IEntryPointBlock)
      {
        firstBlock.DefaultExecutionOutPort?.ClearLinks();
        blocks.Remove(firstBlock);
      }
      else
      {
        // If the first block is not an entry point, its incoming execution links are cleared so
        // the run starts unattached; the last block's outgoing links are cleared in the same way.
        firstBlock.DefaultExecutionInPort?.ClearLinks();
      }
    }
    var lastBlock = blocks.LastOrDefault();
    if (lastBlock != null)
    {
      if (lastBlock is IExitPointBlock)
      {
        lastBlock.DefaultExecutionInPort?.ClearLinks();
        blocks.Remove(lastBlock);
      }
      else
      {
        lastBlock.DefaultExecutionOutPort?.ClearLinks();
      }
    }
    return blocks;
  }

  private GoCollection CreateComponentsFromRecorder(System.Drawing.PointF docPoint)
  {
    var blocks = DropRecorderStepsToAutomation();
    GoCollection goObjects = new();
    // Only blocks that are GoObjects are kept in the returned collection.
    blocks.OfType<GoObject>().ForEach(b => goObjects.Add(b), false);
    return goObjects;
  }

  private void DropOnLink(DragEventArgs e, System.Drawing.PointF docPoint, AutomationLink automationLink)
  {
    // Only execution links accept drops; the link highlight is reset in every case.
    if (automationLink.IsExecutionLink)
    {
      var goCollection = DropOnView(e, docPoint);
      var block = goCollection?.FirstOrDefault() as IConnectionBlock;
      // Insertion needs the first dropped item to be a block with a default execution in-port; one
      // item uses InsertBlock, several use InsertBlocks.
      if (block != null && block.DefaultExecutionInPort != null)
      {
        if (goCollection.Count == 1)
          automationLink.InsertBlock(block);
        else
          automationLink.InsertBlocks(goCollection);
      }
      if (e.Data != null && e.Data.GetDataPresent("TORROVIO_RECORDING_ASSISTANT"))
      {
        this.ArrangeBlocks(false);
      }
    }

    this.ResetLinksHighlightedOnDragOver();
  }

  private void DragOverLink(GoObject goObject, DragEventArgs e)
  {
    if (goObject is AutomationLink link)
    {
      // Non-execution links refuse the drop; other objects leave the effect untouched.
      if (link.IsExecutionLink)
        this.HighlightLinkOnDragOver(link);
      else
        e.Effect = DragDropEffects.None;
    }
  }

  private void DragOverBlock(ConnectionBlock connectionBlock, ComponentIdentity instanceUniqueId, DragEventArgs e)
  {
    // Starts from None so that a block unable to take the instance rejects the drag. When it can,
    // the replacement is previewed and the block is remembered for the drop.
    e.Effect = DragDropEffects.None;

    if (connectionBlock.CanReplaceInstance(instanceUniqueId))
    {
      connectionBlock.ShadowReplaceInstance(instanceUniqueId);
      this.mShadowReplacingBlock = connectionBlock;
      e.Effect = DragDropEffects.Move;
    }
  }

  private void DropOnBlock(DragEventArgs e, PointF docPoint, RaltaRix.Automation.Design.ConnectionBlocks.ConnectionBlock block)
  {
    if (e.Data.GetDataPresent("TORROVIO_OE_ITEM"))
    {
      string serializedStr = e.Data.GetData("TORROVIO_OE_ITEM") as string;
      if (string.IsNullOrEmpty(serializedStr))
        return;
      // An object explorer item directly replaces the block's instance, and the preview is
      // cleared.
      block.ReplaceInstance(new ComponentIdentity(serializedStr), true);
      this.mShadowReplacingBlock = null;
    }
    else if (e.Data.GetDataPresent("TORROVIO_RECORDING_ASSISTANT"))
    {
      // If only one step is selected and it can be used by the block to replace an instance,
      // try replacing the instance on the block.
      var selectedSteps = this.mAutomationRecorderBridge.GetSelectedStepsControlIds();
      if (selectedSteps != null && selectedSteps.Count() == 1)
      {
        var recorderStepId = selectedSteps.FirstOrDefault();
        if (recorderStepId != null && block.CanReplaceInstance(recorderStepId))
        {
          // The step is removed from the recorder only if the replacement reports success, but the
          // preview is cleared either way and no other steps are moved.
          if (block.ReplaceInstance(recorderStepId, true))
          {
            // Remove the step from the Recorder since it was successfully replaced on the block
            this.mAutomationRecorderBridge.RemoveSelectedSteps();
          }
          this.mShadowReplacingBlock = null;
          return;
        }
      }

      // Otherwise, drag and drop a connection of all selected steps
      // based on the circumstances in the sequence they are added to the Recorder.
      var moveToAutomationBlocks = this.DropRecorderStepsToAutomation();
      if (moveToAutomationBlocks == null)
      {
        return;
      }
      var firstBlock = moveToAutomationBlocks.FirstOrDefault();
      if (firstBlock != null)
      {
        // The dragged over block is the root.
        // Position the block's top right of the root and
        // connect the execution ports if there are no other children.
        mAutomationDesignerArrangeProvider.ArrangeBlock(
              firstBlock as GoNode,
              block.Right,
              block.Top
            );
        // Links from the target's execution out-port when it is free; otherwise the new block is
        // moved down by ArrangeVerticalMargin.
        if (!block.DefaultExecutionOutPort.Connected)
        {
          CreateLink(block.DefaultExecutionOutPort, firstBlock.DefaultExecutionInPort);
        }
        else
        {
          firstBlock.Top += ArrangeVerticalMargin;
        }
      }
    }
  }

  public void Replace(
    ComponentIdentity connectableHostId,
    ComponentIdentity newInstanceId,
    bool showWarning)
  {
    // Replaces the instance on every block whose ConnectableUniqueId matches; only concrete
    // ConnectionBlock instances are affected.
    foreach (RaltaRix.Automation.Design.ConnectionBlocks.ConnectionBlock connectionBlock in this.GetBlocks().Where(b => b.ConnectableUniqueId == connectableHostId).OfType<RaltaRix.Automation.Design.ConnectionBlocks.ConnectionBlock>())
    {
      connectionBlock.ReplaceInstance(newInstanceId, showWarning);
    }
  }

  private bool ShouldCreateInGlobalContainer(Type type)
  {
    ScopeAttribute? scopeAttribute = type.GetCustomAttribute<ScopeAttribute>();
    // All four conditions must hold: global default scope, read-only, and movable to Globals.
    if (scopeAttribute != null &&
      scopeAttribute.DefaultScope == ConnectableScope.Global &&
      scopeAttribute.IsReadOnly &&
      scopeAttribute.CanMoveToGlobals)
      return true;

    return false;
  }

  /// <summary>
  /// Types whose default scope is Global keep their scope, and unsited TypeProxy instances are
  /// skipped; otherwise the scope is set to Local with undo disabled, and undo is restored even if
  /// setting the scope throws.
  /// </summary>
  private void ApplyScope(IComponent comp)
  {
    ScopeAttribute? scopeAttribute = comp.GetType().GetAttributes<ScopeAttribute>(true).FirstOrDefault();
    if (scopeAttribute != null && scopeAttribute.DefaultScope == ConnectableScope.Global)
      return;

    // Test delegates are type proxies.
    if (comp is TypeProxy && comp.Site == null)
      return;

    // Disable undo while we set the scope
    IDesignerUndo? undo = this.Automator.ServiceContainer.GetService(typeof(IDesignerUndo)) as IDesignerUndo;
    if (undo != null)
      undo.DisableUndo();
    try
    {
      ExtendedProperty.SetValue(comp, ExtendedProperty.Scope, ConnectableScope.Local);
    }
    finally
    {
      if (undo != null)
        undo.RestoreUndo();
    }
  }

  /// <summary>
  /// Ids with no indexed instance are allowed. ParentAutomationOnly instances are allowed only when
  /// their owning design component is this automator.
  /// </summary>
  private bool AllowInstance(ComponentIdentity instanceUniqueId)
  {
    object obj = this.mCompIndexService.GetInstance(instanceUniqueId);
    if (obj == null)
      return true;

    AutomationAvailablityAttribute? availabilityAttribute = null;
    Type? fundamentalTypeFromInstance = Reflector.GetFundamentalTypeFromInstance(obj);
    if (fundamentalTypeFromInstance != null)
    {
      availabilityAttribute = HierarchyHelper.GetSingleAttribute(fundamentalTypeFromInstance, typeof(AutomationAvailablityAttribute), true) as AutomationAvailablityAttribute;
    }

    if (availabilityAttribute != null && availabilityAttribute.Availability == AutomationAvailability.ParentAutomationOnly)
    {
      IDesignComponent designComponentForInstance = HierarchyHelper.GetDesignComponentForInstance(obj as System.ComponentModel.IComponent);
      if (designComponentForInstance != this.mAutomator)
        return false;
    }
    return true;
  }

  private ICollection GetGroupedObjects(GoSubGraph subGraph)
  {
    ArrayList array = new ArrayList();
    GetGroupedObjects(subGraph, array);
    return array;
  }

  /// <summary>
  /// Recursive: nested subgraphs are not added themselves, only their members, and subgraph handles
  /// and text labels are skipped.
  /// </summary>
  private void GetGroupedObjects(GoSubGraph group, ArrayList objectList)
  {
    foreach (GoObject iter in (GoGroup)group)
    {
      if (iter is GoSubGraph)
      {
        GetGroupedObjects(iter as GoSubGraph, objectList);
      }
      else if (!(iter is GoSubGraphHandle) && !(iter is GoText))
      {
        objectList.Add(iter);
      }
    }
  }

  /// <summary>
  /// Walks the ancestors starting from obj.Parent, so a subgraph never counts as containing itself;
  /// the self-parent check ends the walk at the top.
  /// </summary>
  private bool SubGraphContainsObject(GoSubGraph subGraph, GoObject obj)
  {
    bool objectIsInSubGraph = false;

    for (GoObject parent = obj.Parent; parent != null; parent = parent.Parent)
    {
      if (parent == subGraph)
      {
        objectIsInSubGraph = true;
        break;
      }

      // If the object we found is its own parent, we are at the top
      // of the object heirarchy and no need to continue checking.
      if (parent == parent.Parent)
        break;
    }
    return objectIsInSubGraph;
  }

  /// <summary>
  /// Result order: top-most selected subgraphs, then their grouped members, then other selected
  /// items not already listed. E.g. selecting S1 (which holds S2, which holds block B) together
  /// with B gives [S1, B].
  /// </summary>
  private ICollection FlattenSelection(GoSelection selection)
  {
    ArrayList subGraphs = new ArrayList();
    ArrayList flattenedSelection = new ArrayList();
    ArrayList objectList = new ArrayList();
    ArrayList nonSubGraphs = new ArrayList();

    foreach (GoObject iter in (GoCollection)selection)
    {
      if (iter is GoSubGraph)
      {
        objectList.Add(iter);
      }
      else
      {
        nonSubGraphs.Add(iter);
      }
    }

    subGraphs = new ArrayList();

    foreach (GoSubGraph iter in objectList)
    {
      bool hasParentInList = false;

      foreach (GoSubGraph candidateParent in objectList)
      {
        hasParentInList = SubGraphContainsObject(candidateParent, iter);

        if (hasParentInList == true)
          break;
      }

      // Only subgraphs not inside another selected subgraph are kept, so nested ones contribute
      // through their ancestor's members.
      if (hasParentInList == false)
      {
        subGraphs.Add(iter);
      }
    }

    flattenedSelection.AddRange(subGraphs);

    objectList = new ArrayList();
    foreach (GoSubGraph subGraph in subGraphs)
    {
      objectList.AddRange(GetGroupedObjects(subGraph));
    }
    flattenedSelection.AddRange(objectList);

    // Add the remaining non-subGraph selected items
    foreach (GoObject iter in nonSubGraphs)
    {
      if (!flattenedSelection.Contains(iter))
      {
        flattenedSelection.Add(iter);
      }
    }
    return flattenedSelection;
  }
}
