using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using Northwoods.Go;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Services;
using RaltaRix.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Diagnostics;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Serialization;
using System.Xml.Linq;
using System.Reflection.Emit;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Private;
using Torrovio.RaltaRix.Design;

namespace RaltaRix.Automation.Design
{
	public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService, IToolboxComponentCreator,
    Torrovio.RaltaRix.Design.IAutomationToolboxBridge
	{
        #region Methods

        /// <summary>
        ///	Pastes the copied component nodes, offsetting them by the given X & Y values
        /// </summary>
        /// <param name="componentNodes"></param>

        protected void InternalPaste(List<XmlNode> componentNodes, float offsetX, float offsetY)
		{
            // create the instance deserializer used
            ComponentCreator newCreator = new PasteComponentCreator(this.mDesignerHost);
         
            // Array lists used to store serialization helpers for 
            // subgraphs and links
            ArrayList subGraphs = new ArrayList();
            ArrayList commentNodes = new ArrayList();
            Hashtable connBlocks = new Hashtable();
            Hashtable part = new Hashtable();
            GoCollection pastedObjects = new GoCollection();

            AutomationSerializationHelper linksHelper = null;

            ArrayList linksToConnect = new ArrayList();

            //Finally, identityMap will store our mappings of old ComponentIdentity to new ComponentIdentity
            //these mappings will be used to update ComponentIdentities on blocks.
            Dictionary<ComponentIdentity, ComponentIdentity> identityMap = new Dictionary<ComponentIdentity, ComponentIdentity>(5);

            //Next(lets cheat a little for performance).  we will store our pasted connectables so we don't have to scan
            //the entire document(n x m).
            List<CopiedBlock> copiedBlocks = new List<CopiedBlock>(5);

            // get the connectable index service by default this implementation will find the current 
            IConnectableIndexService connIndexSvc = mDesignerHost.GetService<IConnectableIndexService>(true);

            // start up the serialization helper
            ICopyPasteSerialization svc = (ICopyPasteSerialization)mDesignerHost.GetDesigner(mDesignerHost.RootComponent);
			foreach(XmlNode node in componentNodes)
			{
				if (node.Name.EndsWith("CopiedBlock")) 
				{
                    CopiedBlock cb;
                    svc.StartPasteDeserialization();
                    try
                    {
                        cb = (CopiedBlock)Serializer.ReadObject(node.CreateNavigator(), true, newCreator, mDesignerHost);
                    }
                    finally
                    {
                        svc.EndPasteDeserialization();
                    }

                    //check the host first. this is a chance for the host to validate objects before they get added to the container.
                    //This has been added for the Validation cel and on any other connectablehost that needs to validate itself
                    IValidatePaste lCustomValidator = cb.ConnectableHost as IValidatePaste;
                    if (lCustomValidator != null)
                    {
                        if (lCustomValidator.CheckBeforeAddToContainer())
                        {
                            if (!lCustomValidator.CanPaste(mDesignerHost))
                            {
                                throw new InvalidPasteException();
                            }
                        }
                    }

                    // give the paste operation the opportunity to invalidate the block
                    // and throw an InvalidPasteException
                    if (cb.CheckBeforeAddToContainer())
                    {
                        if (!cb.CanPaste(mDesignerHost))
                        {
                            throw new InvalidPasteException();
                        }
                    }

					// To add the connectable to the site we must first remove the its site
                    cb.ConnectableHost.Site = null;

					// Add it to the document container
                    mAutomator.Container.Add(cb.ConnectableHost);

                    // Make sure all parameters are added to the parent
                    IParamHost ph = cb.ConnectableHost as IParamHost;
                    if (ph != null)
                    {
                        PropertyDescriptor pd = TypeDescriptor.GetProperties(typeof(TypeProxy))["Parent"];

                        foreach (TypeProxy proxy in ph.Controls.OfType<TypeProxy>())
                        {
                            bool wasAlreadinComponents = false;
                            foreach (TypeProxy alreadyIn in mAutomator.Container.Components.OfType<TypeProxy>())
                            {
                                if (alreadyIn.AliasName == proxy.AliasName &&
                                    alreadyIn.ProxiedType == proxy.ProxiedType)
                                {
                                    wasAlreadinComponents = true;
                                    break;
                                }
                            }
                            if (!wasAlreadinComponents)
                            {
                                if (ph is ExitPoint)
                                {
                                    EntryPoint host = mAutomator.GetEntryPoint();
                                    PropertyDescriptor pdc = TypeDescriptor.GetProperties(host)["Controls"];
                                    mCompChangeService.OnComponentChanging(host, pdc);
                                    host.AddParameter(proxy.AliasName, proxy.ProxiedType, false, true);
                                    mCompChangeService.OnComponentChanged(host, pdc, null, host.Controls);
                                }
                                else
                                {
                                    //This causes the parent to be set.
                                    UndoMonitor.BeginIgnoreChanges();
                                    try
                                    {
                                        proxy.Site = null;
                                        mAutomator.Container.Add(proxy);
                                    }
                                    finally
                                    {
                                        UndoMonitor.EndIgnoreChanges();
                                    }
                                    mCompChangeService.OnComponentChanging(proxy, pd);
                                    proxy.Parent = ph;
                                    mCompChangeService.OnComponentChanged(proxy, pd, null, ph);
                                }
                            }
                        }
                    }

					// Track the connectable id for fixupx` in links and blocks cause the ids might change when we paste
					if (!identityMap.ContainsKey(cb.OriginalConnectableHostId))
					{
						identityMap.Add(cb.OriginalConnectableHostId, ExtendedProperty.GetUniqueId(cb.ConnectableHost));
					}

                    //Now we need to check if this connectable had the host bound to it.  
					//Map the InstanceUniqueId in the old Host to a new identity.
					if (cb.HostedInstance != null)
					{
						cb.ConnectableHost.InstanceUniqueId = ExtendedProperty.GetUniqueId(cb.HostedInstance as IComponent);
					}
                    //otherwise this control must point to itself.  In this case we need to change these identities to point
                    //to the control that was pasted.  Since we know the original control got pasted we just need to handle this scenario
                    else if (cb.HostPointsToItself)
                    {
                        //first store off the old Id and then fire the old and change events
                        PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(cb.ConnectableHost)["InstanceUniqueId"];
                        mCompChangeService.OnComponentChanging(cb.ConnectableHost, propertyDescriptor);

                        //point it to the pasted control
                        cb.ConnectableHost.InstanceUniqueId = ExtendedProperty.GetUniqueId(cb.ConnectableHost);

                        //now we need to fire changed event
                        mCompChangeService.OnComponentChanged(cb.ConnectableHost, propertyDescriptor, null, null);
                    }

                    copiedBlocks.Add(cb);
				}
				else if (node.Name.EndsWith("SerializationHelper")) 
				{
					AutomationSerializationHelper helper = (AutomationSerializationHelper)Serializer.ReadObject(node.CreateNavigator(), true, newCreator, mDesignerHost);
					switch (helper.Type)
					{
						case "SubGraph":
							subGraphs.Add(helper);
							break;
						case "Links":
                            if (linksHelper != null)
                            {
                                throw new ApplicationException("More than one Links node in copied XML.");
                            }
							linksHelper = helper;
							break;
						case "Comment":
							commentNodes.Add(helper);
							break;
					}
				}
			}

			// Fix the instance unique id since those may indeed have changed
            foreach (CopiedBlock cb in copiedBlocks)
            {
                if (identityMap.ContainsKey(cb.ConnectableHost.InstanceUniqueId))
                {
                    ComponentIdentity oldIdentity = cb.ConnectableHost.InstanceUniqueId;

                    //Fire the OnComponentChanging event, before updating the host instance
                    PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(cb.ConnectableHost)["InstanceUniqueId"];
                    mCompChangeService.OnComponentChanging(cb.ConnectableHost, propertyDescriptor);

                    cb.ConnectableHost.InstanceUniqueId = identityMap[cb.ConnectableHost.InstanceUniqueId];

                    //Fire the OnComponentChanged event, using the old identity
                    mCompChangeService.OnComponentChanged(cb.ConnectableHost, propertyDescriptor, oldIdentity, cb.ConnectableHost.InstanceUniqueId);
                }
            }

            //next check the blocks if they need to be validated
            for (int i = copiedBlocks.Count - 1; i >= 0; i--)
            {
                CopiedBlock cb = copiedBlocks[i];
                IValidatePaste lCustomValidator = cb.ConnectableHost as IValidatePaste;
                if (lCustomValidator != null)
                {
                    if(!lCustomValidator.CheckBeforeAddToContainer())
                    {
                        if (!lCustomValidator.CanPaste(mDesignerHost))
                        {
                            throw new InvalidPasteException();
                        }
                    }
                }
            }

            // the main loop for recreating blocks from the XML	
            foreach (CopiedBlock cb in copiedBlocks)
			{
                //Add all copied blocks to the document
                foreach (IConnectionBlock con in cb.Blocks)
				{
                    GoObject goCon = (GoObject)con;

					connBlocks.Add(con.PartID, con);

					int nextPartID = mDocument.GetNextPartID();

					part.Add(con.PartID, nextPartID);
                    ((IGoIdentifiablePart)con).PartID = nextPartID;

                    ((IDeserializationCallback)cb.ConnectableHost).OnDeserialization(this.mDesignerHost);
					con.Initialize(cb.ConnectableHost, this.mDesignerHost, false);

					// ADJUST BY SET OFFSET
					goCon.Position = new PointF(goCon.Left + offsetX, goCon.Top + offsetY);

					// OFFSET UNTIL NO HIT
					SizeF size = new SizeF(goCon.Size.Width + 5, goCon.Size.Height + 5);
					while (mDocument.PickObjectsInRectangle(new RectangleF(goCon.Position, size), GoPickInRectangleStyle.SelectableOnlyIntersects, null, 1).Count != 0)
					{
                        goCon.Position = new PointF(goCon.Position.X + 15, goCon.Position.Y + 15);
					}

                    
                    if(con is CustomConnectionBlock)
                    {
                        ((CustomConnectionBlock)con).Layout();
                    }

					// IPostLinkDeserialization's get fix-up calls
					if (con is IPostLinkDeserialization)
					{
						linksToConnect.Add(con);
					}
                    

                    ((IComponent)goCon).Site = null; 

                    //Add it to the site
                    mDesignerHost.Container.Add((IComponent)goCon);
                    
                    //This needs to be added to the document to be serialized correctly. Keep track
                    //in case we fail things can be attempted to be removed
                    mDocument.AddObject(goCon);
                    pastedObjects.Add(goCon);
				}

                //Call our index service to let it know we've added or replaced entries
                connIndexSvc.OnConnectableChanged(ExtendedProperty.GetUniqueId(cb.ConnectableHost), RaltaRix.Design.ComponentIdentity.Empty, cb.ConnectableHost.InstanceUniqueId);
            }

            //Reconcile all links for copied blocks
            if (linksHelper != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("root");
                element.InnerXml = linksHelper.Xml;

                XmlNode linksNode = element.SelectSingleNode("Links");
                foreach (XmlElement linkElement in linksNode.ChildNodes)
                {
                    int oldLinkPartId, newLinkPartId;

                    oldLinkPartId = Convert.ToInt32(linkElement.Attributes["PartID"].Value);
                    newLinkPartId = mDocument.GetNextPartID();
                    bool bValid = true;
                    part.Add(oldLinkPartId, newLinkPartId);
                    linkElement.Attributes["PartID"].Value = newLinkPartId.ToString();

                    //fix up all links from the port ids
                    XmlNode portFrom = linkElement.SelectSingleNode("From");
                    if (portFrom != null)
                    {
                        //If the ConnectionBlock exists with the new Link part then we'll continue
                        //to validate the link, otherwise the link will be removed from design
                        //as it needs both from and to blocks to be valid
                        int oldPartId = Convert.ToInt32(portFrom.Attributes["PartID"].Value);
                        var noodle = (IConnectionBlock)connBlocks[oldPartId];
                        if (noodle != null)
                        {
                            portFrom.Attributes["PartID"].Value = noodle.PartID.ToString();

                            //if the component id is the same as the connectable id we want to reset
                            //this to the new pasted connectable if its not then leave it
                            if (portFrom.Attributes["MemberComponentId"] != null
                                    && portFrom.Attributes["ConnectableId"].Value == portFrom.Attributes["MemberComponentId"].Value)
                            {
                                portFrom.Attributes["MemberComponentId"].Value = noodle.ConnectableUniqueId.ToString();
                            }

                            portFrom.Attributes["ConnectableId"].Value = noodle.ToString();
                        }
                        else
                        {
                            bValid = false; 
                        }
                    }

                    XmlNode portTo = linkElement.SelectSingleNode("To");
                    if (portTo != null && bValid)
                    {
                        int oldPartId = Convert.ToInt32(portTo.Attributes["PartID"].Value);
                        var noodle = (IConnectionBlock)connBlocks[oldPartId];
                        if (noodle != null)
                        {
                            portTo.Attributes["PartID"].Value = noodle.PartID.ToString();

                            //just like above for from
                            if (portTo.Attributes["MemberComponentId"] != null)
                            {
                                if (portTo.Attributes["ConnectableId"].Value == portTo.Attributes["MemberComponentId"].Value)
                                {
                                    portTo.Attributes["MemberComponentId"].Value = noodle.ConnectableUniqueId.ToString();
                                }

                                portTo.Attributes["ConnectableId"].Value = noodle.ToString();
                            }
                        }
                        else
                        {
                            bValid = false;
                        }
                    }
                    //fix up the link points
                    XmlNode linkPoints = linkElement.SelectSingleNode("LinkPoints");
                    if (linkPoints != null)
                    {
                        PointConverter converter = new PointConverter();
                        foreach (XmlNode linkPoint in linkPoints.ChildNodes)
                        {
                            Point pt;
                            try
                            {
                                pt = (Point)converter.ConvertFromInvariantString(linkPoint.Attributes["value"].Value);
                            }
                            catch (Exception e)
                            {
                                Diagnostic.TraceWarning(TraceCategory.SERIALIZATION,
                                    string.Format("Formatting problem likely due to older design file format: {0}", e.Message));
                                pt = (Point)converter.ConvertFromString(linkPoint.Attributes["value"].Value);
                            }
                            PointF ptf = new PointF(pt.X + offsetX, pt.Y + offsetY);
                            linkPoint.Attributes["value"].Value = converter.ConvertToInvariantString(Point.Round(ptf));
                        }
                    }

                    if(bValid)
                    { 
                        //we're ready to go then deserialize the link and add it to design
                        AutomationLink newLink = mDocument.DeserializeLink(linkElement.CreateNavigator());

                        if (newLink != null)
                        {
                            pastedObjects.Add(newLink);
                        }
                    }
                }
            }

            //Reconcile any comments
            foreach (AutomationSerializationHelper comment in commentNodes)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("root");
                element.InnerXml = comment.Xml;

                //This should alwasy be "Comments"
                XmlNode comments = element.SelectSingleNode("Comments");
                if (comments != null)
                {
                    foreach (XmlElement commentElement in comments.ChildNodes)
                    {
                        //get the partID for this comment and set a new one
                        XmlAttribute partIDAttr = commentElement.Attributes["PartID"];
                        if (partIDAttr == null)
                        {
                            throw new XmlException("Document comment xml element does not have PartID element.");
                        }

                        //Increment the partID and store off the new part identifier
                        int oldPartId = Convert.ToInt32(partIDAttr.Value);
                        int partId = mDocument.GetNextPartID();

                        partIDAttr.Value = partId.ToString();
                        part.Add(oldPartId, partId);
                        
                        //now adjust the Position
                        XmlAttribute positionAttr = commentElement.Attributes["Position"];
                        if (positionAttr == null)
                        {
                            throw new XmlException("Document comment xml element does not have Position element.");
                        }

                        PointConverter converter = new PointConverter();
                        Point pt;
                        try
                        {
                            pt = (Point)converter.ConvertFromInvariantString(positionAttr.Value);
                        }
                        catch (Exception e)
                        {
                            Diagnostic.TraceWarning(TraceCategory.SERIALIZATION,
                                string.Format("Formatting problem likely due to older design file format: {0}", e.Message));
                            pt = (Point)converter.ConvertFromString(positionAttr.Value);
                        }
                        PointF newPoint = new PointF(pt.X + offsetX, pt.Y + offsetY);
                        positionAttr.Value = converter.ConvertToInvariantString(Point.Truncate(newPoint));

                        //Fix up the comments anchor part id
                        XmlAttribute anchorAttr = commentElement.Attributes["AnchorPartId"];
                        if (anchorAttr != null)
                        {
                            int anchorId = Convert.ToInt32(anchorAttr.Value);
                            if (part.ContainsKey(anchorId))
                            {
                                int val = (int) part[anchorId];
                                anchorAttr.Value = val.ToString();
                            }
                            else
                            {
                                anchorAttr.Value = "-1";
                            }
                        }

                        //We need to deserialize the comment and at it to the document.
                        GoBalloon newComment = mDocument.DeserializeComment(commentElement.CreateNavigator());
                        mDocument.Add(newComment);
                        pastedObjects.Add(newComment);
                    }
                }
            }

            // Reconcile any sub-graph nodes
			foreach (AutomationSerializationHelper helper in subGraphs)
			{
                XmlDocument doc = new XmlDocument();
                XmlElement subGraphElement = doc.CreateElement("SubGraphs");
                subGraphElement.InnerXml = helper.Xml;

                foreach (XmlNode subGraphNode in subGraphElement.ChildNodes)
                {
                    FixupSubGraphPartIds(subGraphNode, part);
                    GoSubGraph subGraph = mDocument.DeserializeSubGraph(subGraphNode.CreateNavigator());
                    mDocument.Add(subGraph);
                    pastedObjects.Add(subGraph);
                }
			}

            foreach (IPostLinkDeserialization deserializedBlock in linksToConnect)
			{
                deserializedBlock.OnLinksDeserialized();
			}

            //Select the pasted blocks
            this.Selection.Clear();
            this.Selection.AddRange(pastedObjects);

            //Scroll to the top of the pasted blocks, this should be the top left most part of the pasted blocks
            if (this.Selection.Count > 0)
            {
                float top = 0;
                float left = 0;
                float height = 0;
                float width = 0;
                bool firstBlock = true;
                foreach (GoObject obj in this.Selection)
                {
                    if (firstBlock)
                    {
                        top = obj.Top;
                        left = obj.Left;
                        height = obj.Bottom;
                        width = obj.Right;
                        firstBlock = false;
                    }

                    if (obj.Top < top)
                    {
                        top = obj.Top;
                    }
                    if (obj.Left < left)
                    {
                        left = obj.Left;
                    }
                    if (obj.Bottom > height)
                    {
                        height = obj.Bottom;
                    }
                    if (obj.Right > width)
                    {
                        width = obj.Right;
                    }
                }

                //Scroll the selected connectables into view
                ScrollRectangleToVisible(new RectangleF(left, top, width - left, height - top));
            }

            //Check for Configuration Issues
            ShowComponentErrors();
        }

        protected override void OnObjectEdited(GoSelectionEventArgs evt)
        {
            base.OnObjectEdited(evt);

            if ((evt.GoObject != null) && (evt.GoObject.Parent is GoBalloon))
			{
                // get the Process from the host
                IComponentChangeService changeService = ((IDesignComponent)this.mAutomator).ServiceContainer.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

                // if we couldnt find it throw an exception
                if (changeService == null)
                {
                    throw new ServiceNotAvailableException(typeof(IComponentChangeService));
                }

                //Fire the component changed event, Undo will mark the design for Save.
                changeService.OnComponentChanged(this.mAutomator, null, null, null);
			}
        }

        public override void LayoutScrollBars(bool update)
        {
            base.LayoutScrollBars(update);

            LayoutVScrollBars();
            LayoutHScrollBars();

            base.AutoScrollRegion = new Size(base.VerticalScrollBar.Width * 2, base.HorizontalScrollBar.Height * 2);
        }

        /// <summary>
        /// Determines whether the current mode of the designer control
        /// allows modifications
        /// </summary>
        /// <returns></returns>
        public bool CanModify()
        {
            if (!this.mIsReadOnly && this.mDebugger != null && this.mDebugger.Status == DebugStatus.Stopped)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///	MoveSelection overridden to handle the case when a lot of block
        ///	are selected and they are all moved to the left.  This means that 
        ///	blocks will disappear beyond -positions which is not allowed.
        ///	<param name="sel" type="GoSelection">The selection to be moved</param>
        ///	<param name="offset" type="SizeF">The offset of the move</param>
        ///	<param name="grid" type="bool">If the points should be snapped to the grid</param>
        /// </summary>
        public override void MoveSelection(GoSelection sel, SizeF offset, bool grid)
        {
            // move all selected blocks movement if block is moved outside designer surface
            // only the blocks inside the design surface will move
            if (!CanModify())
            {
                return;
            }

            // get the bounding rectangle surrounding all objects in the selection 
            RectangleF boundingRect = GoDocument.ComputeBounds(sel, this);
            float xOffset;
            float yOffset;

            // set x offset
            if (boundingRect.Left + offset.Width < 0)
            {
                xOffset = boundingRect.Left * -1;
            }
            else
            {
                xOffset = offset.Width;
            }

            // set y offset
            if (boundingRect.Top + offset.Height < 0)
            {
                yOffset = boundingRect.Top * -1;
            }
            else
            {
                yOffset = offset.Height;
            }

            //MSA-14927 - Undo does not undo move blocks from right to left
            //Tracking of undo and undo of these blocks moved from right to left needs
            //to be a part of the move and done using an event based implementation
            //
            // get the undo serialization service (null if not supported) and 
            // store it off for the operation            
            if (!mMoveStarted)
            {
                mMoveStarted = true;
                if (mUndoSerializationService != null)
                {
                    mUndoTransaction = mDesignerHost.CreateTransaction("Move Connection Blocks");
                    
                    //Fire an OnComponentChanging event for for each item in the selection.  (this matches the logic to fire
                    //the Changed event below)
                    foreach (GoObject go in this.Selection)
                    {
                        PropertyDescriptor propertyDesc = TypeDescriptor.GetProperties(go)["Location"];

                        //If the compChangeService is not null, fire an event
                        if (mCompChangeService != null)
                        {
                            //Fire the OnComponentChanging event
                            mCompChangeService?.OnComponentChanging(go.SelectionObject, propertyDesc);
                        }
                    }
                }
            }

            //call the normal method now
            base.MoveSelection(sel, new SizeF(xOffset, yOffset), grid);
            

        }

        /// <summary>
        /// This method converts a screen point to document coordinates.
        /// </summary>
        /// <param name="x">Screen X</param>
        /// <param name="y">Screen Y</param>
        /// <returns>Document position</returns>
        public PointF ConvertScreenToDoc(int x, int y)
        {
            Point screenPoint = new Point(x, y);
            Point clientPoint = this.PointToClient(screenPoint);
            return this.ConvertViewToDoc(clientPoint);
        }

        /// <summary>
        /// This method converts a client point to screen coordinates.
        /// </summary>
        /// <param name="x">Client X</param>
        /// <param name="y">Client Y</param>
        /// <returns>Screen position</returns>
        public Point ConvertDocToScreen(int x, int y)
        {
            Point clientPoint = new Point(x, y);
            return this.PointToScreen(clientPoint);
        }

        /// <summary>
        /// Creates a new type instance on the designer surface
        /// </summary>
        /// <param name="type"></param>
        public void CreateInstance(Type type)
        {
            this.CreateInstance(type, new Point(50, 50));
        }

        /// <summary>
        /// Creates a new type instance on the designer surface at a particular position
        /// </summary>
        /// <param name="type"></param>
        /// <param name="docPoint"></param>
        public ConstructorBlock CreateInstance(Type type, Point docPoint)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            MemberInfo[] constructors;
            if (!type.IsValueType)
            {
                ConstructorInfo[] constructorInfoArray = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
                if (constructorInfoArray.Length == 0)
                {
                    this.mUIService.ShowMessage("Type " + type.FullName + " does not have a constructor.");
                    return null;
                }

                // select the constructor
                MethodBase selectedConstructor =
                    this.mAutomationUIBridge.ShowMethodOverloadWindow(constructorInfoArray);
                if(selectedConstructor == null)
                {
                    return null;
                }

                constructors = new MemberInfo[] { selectedConstructor };
            }
            else
            {
                constructors = new MemberInfo[0];
            }           
            
            // Get the designer host service and store it off for later throw an exception
            // if it cant be found
            IDesignerHost host = ((IDesignComponent)this.mAutomator).ServiceContainer.GetService(typeof(IDesignerHost)) as IDesignerHost;

            // if we couldnt find it throw an exception
            if (host == null)
            {
                throw new ServiceNotAvailableException(typeof(IDesignerHost));
            }

            // now add a constructor object instance to the design surface
            ConnectableConstructor hostedConstructor = (ConnectableConstructor)host.CreateComponent(typeof(ConnectableConstructor));
          
            // set the type on the new constructor
            hostedConstructor.ConstructType = type;

            ConstructorBlock block = (ConstructorBlock)this.AddComponentToDocument(
                hostedConstructor,
                hostedConstructor.UniqueId,
                typeof(ConnectableConstructor),
                constructors,
                string.Empty,
                docPoint,
                false,
                true);

            //apply scope to the existing component.
            if (!ComponentIdentity.IsNullOrEmpty(hostedConstructor.InstanceUniqueId))
            {
                IComponent component = mCompIndexService.GetInstance(hostedConstructor.InstanceUniqueId);
                if (component != null)
                {
                    ApplyScope(component);
                }
            }

            block.StartRenaming();
			return block;
        }

        /// <summary>
        ///	Creates a link given to ports and add it to the document
        /// </summary>
        /// <param name="fromPort">The port where the link should start</param>
        /// <param name="toPort">The port where the link should end</param>
        /// <returns>the link created</returns>
        public IAutomationLink CreateLink(IConnectionPort fromPort, IConnectionPort toPort)
        {
            if (fromPort == null)
            {
                throw new ArgumentNullException("fromPort");
            }

            if (toPort == null)
            {
                throw new ArgumentNullException("toPort");
            }

            return this.InternalCreateLink((IGoPort)fromPort, (IGoPort)toPort);
        }

		/// <summary>
		///	Overridden to return the AutomationLink.  This allows us to call any
		///	library link routine as opposed to having to cast everytime.
		/// </summary>
		/// <param name="fromPort">The from port in the link</param>
		/// <param name="toPort">The to port in the link</param>
		/// <returns>The AutomationLink</returns>
		public override IGoLink CreateLink(IGoPort fromPort, IGoPort toPort)
		{
			if (fromPort == null)
			{
				throw new ArgumentNullException("fromPort");
			}

			if (toPort == null)
			{
				throw new ArgumentNullException("toPort");
			}

            return (IGoLink)InternalCreateLink(fromPort, toPort);   
		}

        private IAutomationLink InternalCreateLink(IGoPort fromPort, IGoPort toPort)
        {
            ConnectionPort castFrom = (ConnectionPort)fromPort;
            ConnectionPort castTo = (ConnectionPort)toPort;

            ArrayList nodes = new ArrayList();
            GoNode exitPointNode = (GoNode)castTo.ParentNode;
            nodes.Add(exitPointNode);
            // store off the subgraph in case the ports live in the same subgroup
            GoSubGraph fromSub = GetSubGraph((GoObject)fromPort);
            GoSubGraph toSub = GetSubGraph((GoObject)toPort);

            // get a designer transaction to make this operation available in undo
            DesignerTransaction transaction = mDesignerHost.CreateTransaction("Create Automation Link");
            AutomationLink link;
            try
            {
                //Create a new empty link
                link = new AutomationLink();

                // set the serialized part id for this link
                link.PartID = ((AutomationDocument)this.Document).GetNextPartID();

                // now set the from and to ports
                link.FromPort = fromPort;
                link.ToPort = toPort;

                // if the graph elements belong to the same subgrap then add it to the subgraph, otherwise to the document
                if (fromSub != null && fromSub == toSub)
                {
                    ((GoGroup)fromSub).Add(link);
                }
                // otherwise so the items dont live in the same subgraph so move it to the document
                else
                {
                    mDocument.Add(link);
                }

            }
            catch
            {
                // since the link couldnt be created cancel the transaction
                transaction.Cancel();
                throw;
            }
            finally
            {
                // make sure transaction was not cancelled, commit it
                if (!transaction.Canceled)
                {
                    transaction.Commit();
                }
            }
            if (this.PortConnected != null)
            {
                OnPortConnected(link, castFrom, castTo, null);
                OnPortConnected(link, castTo, castFrom, null);
            }
            return link;
        }

        /// <summary>
        /// Adds a new type proxy at the optimal position to the port 
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public IConnectionBlock AddTypeProxy(IConnectionPort port)
        {
            return AddTypeProxy(port, true);
        }

        /// <summary>
        /// Adds a new type proxy at the optimal position to the port 
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public IConnectionBlock AddTypeProxy(IConnectionPort port, bool autoLink)
        {
            ConnectionPort castPort = (ConnectionPort)port;
            Point position = Point.Truncate(new PointF(castPort.Left + 50f, castPort.Top + 10f));
            return this.AddTypeProxy(castPort, position, autoLink);
        }


        /// <summary>
        /// Returns the full name from the connectable host id
        /// </summary>
        /// <param name="hostId"></param>
        /// <returns></returns>
        public string GetBlockFullName(ComponentIdentity hostId)
        {
            var blocks = mDocument.GetBlocksForConnectableHostId(hostId);
            if (blocks.Length == 0)
            {
                return string.Empty;
            }

            IConnectionBlock block = blocks[0];
            if (block == null)
            {
                return string.Empty;
            }

            return block.FullName;
        }
        /// <summary>
        /// Scrolls to the block with the hostid that has been passed in 
        /// </summary>
        /// <param name="hostId">the host id of the connectable</param>
        /// <param name="select">determines if the referred block should be selected as well</param>
        public bool ScrollToVisible(ComponentIdentity hostId, bool select)
        {
            var blocks = mDocument.GetBlocksForConnectableHostId(hostId);
            if (blocks.Length == 0) 
            {
                return false; 
            }
            GoObject obj = (GoObject)blocks[0];
            return this.ScrollToVisible(new List<GoObject> { obj }, select);
        }

        /// <summary>
        /// Scrolls to the block whose label contains the string passed in 
        /// </summary>
        /// <param name="text">the text to search</param>
        /// <param name="select">determines if the referred block should be selected as well</param>
        public bool ScrollToVisible(string text, bool select)
        {
            var objs = mDocument.Objects;
            if (objs.Length == 0)
            {
                return false;
            }

            foreach (var obj in objs)
            {
                IConnectionBlock block = obj as IConnectionBlock;

                if (block != null)
                {
                    if (block.FullName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                        || block.ConnectableHost.DisplayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        GoObject goObj = (GoObject)obj;
                        return this.ScrollToVisible(goObj, select);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scrolls to the block from a selected object 
        /// </summary>
        /// <param name="obj">the selected object</param>
        /// <param name="select">determines if the referred block should be selected as well</param>
        public bool ScrollToVisible(object obj, bool select)
        {
            GoObject goObj = obj as GoObject;

            if (goObj == null)
            {
                return false;
            }

            return this.ScrollToVisible(new GoObject[] { goObj }, select);
        }

        /// <summary>
        /// Scrolls the view to whatever item the passed in enumerable is contained in, in this case objects
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public bool ScrollToVisible(IEnumerable<GoObject> objects, bool select)
        {
            if(objects == null || !objects.Any())
            {
                return false;
            }

            if(base.InvokeRequired)
            {
                return (bool) base.Invoke(new Func<bool>(() => ScrollToVisible(objects, select)));
            }

            if (select)
            {
                GoObject obj = objects.ElementAt(0);
                this.Selection.Clear();
                this.Selection.Focused = true;
                this.Selection.Add(obj);
            }

            RectangleF extent = GetSurroundingRectangle(objects);
            if (!base.DocExtent.Contains(extent))
            {
                base.ScrollRectangleToVisible(extent);
            }

            return true;
        }

        /// <summary>
        ///Scrolls to a connectable block with a hard coded part identity, which can be determined from the .connectable.xml file
        ///<param name = "partId"> the part id from the BasicConnectionBlock tag inside the connectable.xml file</param>
        ///<param name = "select"> determines if the block should be selected or not </param>
        /// </summary>
        public bool ScrollToVisible(int partId, bool select)
        {
            var igp = mDocument.FindPartID(partId);
            if (igp == null)
            {
                return false;
            }
            return this.ScrollToVisible(igp, select);
        }
        #endregion
        /// <summary>
        /// Method for adding a proxy of the type to the scope that it is dropped on
        /// </summary>
        public RaltaRix.Automation.Design.ConnectionBlocks.CustomConnectionBlock AddTypeProxy(ConnectionPort port, Point position, bool autoLink)
        {
            return this.AddTypeProxy(port, position, string.Empty, autoLink);
        }

		/// <summary>
		/// Method for adding a proxy of the type to the scope that it is dropped on and providing a name for the proxy.
		/// </summary>
		public RaltaRix.Automation.Design.ConnectionBlocks.CustomConnectionBlock AddTypeProxy(ConnectionPort port, Point position, string proxyName, bool autoLink)
		{
			return this.AddTypeProxy(port.DataType, port, position, proxyName, autoLink);
		}

		/// <summary>
		/// Method for adding a proxy of the type to to the scope.  No auto linking is performed and the proxy is not place any where
		/// </summary>
		public IConnectionBlock AddTypeProxy(Type proxiedType)
		{
			return this.AddTypeProxy(proxiedType, null, System.Drawing.Point.Empty, null, false);
		}

		/// <summary>
		/// Method for adding a proxy of the type to to the scope.  This allows for immediate auto linking upon creation 
		/// of the proxy.
		/// </summary>
		public IConnectionBlock AddTypeProxy(Type proxiedType, IConnectionPort incomingDataPort)
		{
			return this.AddTypeProxy(proxiedType, incomingDataPort, Point.Empty, null, true);
		}
	}
}
