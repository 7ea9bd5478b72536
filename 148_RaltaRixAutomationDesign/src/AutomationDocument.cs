#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Northwoods.Go;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using Torrovio.Shared;
#endregion

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// The design-time document of one automation: its blocks, links, comments and groups (sub-graphs), each
	/// known by a part id unique in the document. It is saved as the automation's "AutomationDocument" element:
	/// the blocks under Objects, the links under Links (the two sections the runtime document reads), the
	/// comments under Comments and the groups under SubGraphs.
	/// </summary>
	public class AutomationDocument : GoDocument, IDesignAutomationDocument
	{
		#region Constants
		private const string OBJECTS = "Objects";
		private const string LINKS = "Links";
		private const string COMMENTS = "Comments";
		private const string COMMENT = "Comment";
		private const string SUBGRAPHS = "SubGraphs";
		private const string SUBGRAPH = "SubGraph";
		private const string PART_ID = "PartID";
		private const string POSITION = "Position";
		private const string SIZE = "Size";
		private const string ANCHOR_PART_ID = "AnchorPartId";
		private const string TEXT = "Text";
		private const string EXPANDED = "Expanded";
		private const string CHILD = "Child";
		#endregion

		#region Variables
		private IDesignComponent mOwner;
		private readonly IServiceProvider mServiceProvider;
		private int mLastPartID;
		private int mSuppressChangeEvents;
		private XPathNavigator mObjectsNavigator;
		private XPathNavigator mLinksNavigator;
		private XPathNavigator mCommentsNavigator;
		private XPathNavigator mSubGraphsNavigator;
		private bool mDisposed;
		#endregion

		#region Constructors
		public AutomationDocument(IDesignComponent owner, IServiceProvider serviceProvider)
		{
			mOwner = owner ?? throw new ArgumentNullException("owner");
			mServiceProvider = serviceProvider;
		}
		#endregion

		#region Properties
		public IAutomator Automator
		{
			get { return mOwner as IAutomator; }
		}

		/// <summary>
		/// Gets the blocks, links, comments and groups of the document, those inside groups included.
		/// </summary>
		public Array Objects
		{
			get { return AllObjects().ToArray(); }
		}

		/// <summary>
		/// Gets whether changes are not reported to the design (see <see cref="BeginSuppressChangeEvents"/>).
		/// </summary>
		public bool ChangeEventsSuppressed
		{
			get { return mSuppressChangeEvents > 0; }
		}
		#endregion

		#region Objects and part ids
		/// <summary>
		/// Every object of the document, top level first, then the members of each group.
		/// </summary>
		private IEnumerable<GoObject> AllObjects()
		{
			foreach (GoObject obj in this)
			{
				yield return obj;
				if (obj is GoSubGraph subGraph)
				{
					foreach (GoObject child in SubGraphMembers(subGraph))
						yield return child;
				}
			}
		}

		private static IEnumerable<GoObject> SubGraphMembers(GoSubGraph subGraph)
		{
			foreach (GoObject child in subGraph)
			{
				if (child is IGoIdentifiablePart)
				{
					yield return child;
					if (child is GoSubGraph inner)
					{
						foreach (GoObject innerChild in SubGraphMembers(inner))
							yield return innerChild;
					}
				}
			}
		}

		/// <summary>
		/// Returns a part id that no object of the document has yet.
		/// </summary>
		public int GetNextPartID()
		{
			foreach (IGoIdentifiablePart part in AllObjects().OfType<IGoIdentifiablePart>())
			{
				if (part.PartID > mLastPartID)
					mLastPartID = part.PartID;
			}
			return ++mLastPartID;
		}

		/// <summary>
		/// Finds the object with the given part id, or null.
		/// </summary>
		public GoObject FindPartID(int partId)
		{
			if (partId < 0)
				return null;
			return AllObjects().FirstOrDefault(obj => obj is IGoIdentifiablePart part && part.PartID == partId);
		}

		/// <summary>
		/// Adds an object to the document, giving it a part id first if it has none.
		/// </summary>
		public void AddObject(GoObject obj)
		{
			if (obj is IGoIdentifiablePart part && part.PartID < 0)
				part.PartID = GetNextPartID();
			Add(obj);
		}

		public override void Add(GoObject obj)
		{
			base.Add(obj);
			OnDocumentChanged();
		}

		public override bool Remove(GoObject obj)
		{
			bool removed = base.Remove(obj);
			if (removed)
				OnDocumentChanged();
			return removed;
		}

		/// <summary>
		/// Removes an object from the document or from the group that holds it; <paramref name="removed"/> tells
		/// whether it stood there.
		/// </summary>
		public void Remove(GoObject obj, out bool removed)
		{
			removed = obj.Parent != null ? obj.Parent.Remove(obj) : Remove(obj);
		}

		/// <summary>
		/// Stops reporting changes of the document to the design until the matching <see cref="EndSuppressChangeEvents"/>.
		/// </summary>
		public void BeginSuppressChangeEvents()
		{
			mSuppressChangeEvents++;
		}

		public void EndSuppressChangeEvents()
		{
			if (mSuppressChangeEvents > 0)
				mSuppressChangeEvents--;
		}

		/// <summary>
		/// Tells the design that the automation changed (it is to be saved), unless changes are suppressed or the
		/// document is being loaded.
		/// </summary>
		private void OnDocumentChanged()
		{
			if (ChangeEventsSuppressed || mOwner == null || mObjectsNavigator != null)
				return;
			IComponentChangeService changeService = mServiceProvider?.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			changeService?.OnComponentChanged(mOwner, null, null, null);
		}
		#endregion

		#region Blocks
		public IEnumerable<IConnectionBlock> GetBlocks()
		{
			return AllObjects().OfType<IConnectionBlock>();
		}

		public IEnumerable<IAutomationLink> GetLinks()
		{
			return AllObjects().OfType<IAutomationLink>();
		}

		public IEnumerable<ICommentBlock> GetCommentBlocks()
		{
			return AllObjects().OfType<ICommentBlock>();
		}

		/// <summary>
		/// Gets the blocks of the connectable (the instance) with the given id.
		/// </summary>
		public IConnectionBlock[] GetBlocksForConnectableId(ComponentIdentity connectableId)
		{
			return GetBlocks().Where(block => block.ConnectableUniqueId == connectableId).ToArray();
		}

		/// <summary>
		/// Gets the blocks whose connectable host has the given id.
		/// </summary>
		public IConnectionBlock[] GetBlocksForConnectableHostId(ComponentIdentity connectableHostId)
		{
			return GetBlocks().Where(block => block.ConnectableHost != null && block.ConnectableHost.UniqueId == connectableHostId).ToArray();
		}

		/// <summary>
		/// Gets the blocks of connectables that belong to the design component with the given id.
		/// </summary>
		public IConnectionBlock[] GetBlocksForDesignComponentId(ComponentIdentity designComponentId)
		{
			return GetBlocks().Where(block => !ComponentIdentity.IsNullOrEmpty(block.ConnectableUniqueId)
				&& block.ConnectableUniqueId.ParentId == designComponentId).ToArray();
		}

		/// <summary>
		/// Called when a block's connectable instance changed id (replaced, or made a placeholder).
		/// </summary>
		public void UpdateBlockInstanceId(IConnectionBlock block, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId)
		{
			if (block == null)
				throw new ArgumentNullException("block");
			Diagnostic.TraceVerbose(TraceCategory.AUTOMATION,
				string.Format("AutomationDocument: block {0} changed instance id from {1} to {2}", block.PartID, oldInstanceId, newInstanceId));
			OnDocumentChanged();
		}

		public void RemoveAllBlocks()
		{
			foreach (IConnectionBlock block in GetBlocks().ToList())
				RemoveBlock(block);
		}

		/// <summary>
		/// Removes a block with the links connected to it.
		/// </summary>
		public void RemoveBlock(IConnectionBlock block)
		{
			if (block == null)
				throw new ArgumentNullException("block");
			foreach (IAutomationLink link in block.ConnectedLinks.ToList())
				RemoveFromOwner((GoObject)link);
			block.OnRemove();
			RemoveFromOwner((GoObject)block);
		}

		public void RemoveCommentBlock(ICommentBlock commentBlock)
		{
			if (commentBlock == null)
				throw new ArgumentNullException("commentBlock");
			RemoveFromOwner((GoObject)commentBlock);
		}

		private void RemoveFromOwner(GoObject obj)
		{
			if (obj.Parent != null)
				obj.Parent.Remove(obj);
			else
				Remove(obj);
		}

		public bool ContainsBlocks()
		{
			return GetBlocks().Any();
		}

		public bool ContainsPlaceholders()
		{
			return GetBlocks().Any(block => block.ConnectableHost != null && block.ConnectableHost.IsPlaceholder);
		}
		#endregion

		#region Serialization
		public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
		{
			XmlElement root = document.CreateElement(name);
			XmlElement objects = document.CreateElement(OBJECTS);
			XmlElement links = document.CreateElement(LINKS);
			XmlElement comments = document.CreateElement(COMMENTS);
			XmlElement subGraphs = document.CreateElement(SUBGRAPHS);
			root.AppendChild(objects);
			root.AppendChild(links);
			root.AppendChild(comments);
			root.AppendChild(subGraphs);

			foreach (GoObject obj in AllObjects())
			{
				if (obj is IConnectionBlock block)
				{
					XmlElement element = block.Serialize(document, obj.GetType().Name, serviceProvider);
					if (element != null)
						objects.AppendChild(element);
				}
				else if (obj is AutomationLink link)
				{
					XmlElement element = link.Serialize(document, "Link", serviceProvider);
					if (element != null)
						links.AppendChild(element);
				}
				else if (obj is GoBalloon balloon)
				{
					SerializeComment(balloon, root, document);
				}
				else if (obj is GoSubGraph subGraph)
				{
					SerializeSubGraph(subGraph, null, subGraphs, document, serviceProvider, false);
				}
			}
			return root;
		}

		/// <summary>
		/// Keeps the sections of the saved document; the objects are made in <see cref="OnDeserializationComplete"/>,
		/// once the connectables they show are loaded.
		/// </summary>
		public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			if (navigator == null)
				throw new ArgumentNullException("navigator");
			mObjectsNavigator = navigator.SelectSingleNavigator(OBJECTS);
			mLinksNavigator = navigator.SelectSingleNavigator(LINKS);
			mCommentsNavigator = navigator.SelectSingleNavigator(COMMENTS);
			mSubGraphsNavigator = navigator.SelectSingleNavigator(SUBGRAPHS);
		}

		public void OnDeserialization(object sender)
		{
		}

		/// <summary>
		/// Makes the blocks (each for the connectable host its ConnectableUniqueId names), then the links between
		/// their ports, the comments and the groups.
		/// </summary>
		public void OnDeserializationComplete(object sender)
		{
			if (mObjectsNavigator == null && mLinksNavigator == null && mCommentsNavigator == null && mSubGraphsNavigator == null)
				return;

			IServiceProvider serviceProvider = sender as IServiceProvider ?? mServiceProvider;
			if (serviceProvider == null)
				throw new ArgumentException("sender must implement IServiceProvider");

			XPathNavigator objects = mObjectsNavigator, links = mLinksNavigator, comments = mCommentsNavigator, subGraphs = mSubGraphsNavigator;
			BeginSuppressChangeEvents();
			try
			{
				foreach (XPathNavigator blockNavigator in Children(objects))
					DeserializeBlock(blockNavigator, serviceProvider);
				mObjectsNavigator = null;

				foreach (XPathNavigator linkNavigator in Children(links))
					DeserializeLink(linkNavigator);
				foreach (XPathNavigator commentNavigator in Children(comments))
					Add(DeserializeComment(commentNavigator));
				foreach (XPathNavigator subGraphNavigator in Children(subGraphs))
					Add(DeserializeSubGraph(subGraphNavigator));

				foreach (IPostLinkDeserialization block in GetBlocks().OfType<IPostLinkDeserialization>().ToList())
					block.OnLinksDeserialized();
			}
			finally
			{
				mObjectsNavigator = mLinksNavigator = mCommentsNavigator = mSubGraphsNavigator = null;
				EndSuppressChangeEvents();
			}
		}

		private static IEnumerable<XPathNavigator> Children(XPathNavigator section)
		{
			if (section == null)
				yield break;
			XPathNavigator child = section.Clone();
			if (!child.MoveToFirstChild())
				yield break;
			do
			{
				if (child.NodeType == XPathNodeType.Element)
					yield return child.Clone();
			}
			while (child.MoveToNext());
		}

		/// <summary>
		/// Makes the block of one Objects element. A block whose connectable cannot be found is left out with a warning.
		/// </summary>
		private IConnectionBlock DeserializeBlock(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			XPathNavigator idNavigator = navigator.SelectSingleNavigator("ConnectableUniqueId");
			string id = idNavigator?.GetAttributeValue("Value", null);
			if (string.IsNullOrEmpty(id))
			{
				Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, "AutomationDocument: a block without ConnectableUniqueId is skipped.");
				return null;
			}

			IComponentIndexService indexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			if (indexService == null)
				throw new ServiceNotAvailableException(typeof(IComponentIndexService));

			// the stored id, else the id qualified by the owner's id (as the runtime document resolves it)
			ComponentIdentity connectableId = new ComponentIdentity(id);
			IConnectableHost host = indexService.GetInstance(connectableId) as IConnectableHost;
			if (host == null)
			{
				connectableId = new ComponentIdentity(string.Format("{0}\\{1}", ExtendedProperty.GetUniqueId(mOwner), id));
				host = indexService.GetInstance(connectableId) as IConnectableHost;
			}
			if (host == null)
			{
				Diagnostic.TraceWarning(TraceCategory.SERIALIZATION,
					string.Format("AutomationDocument: no connectable '{0}' in automation '{1}'; its block is skipped.", id, mOwner.Name));
				return null;
			}

			IConnectionBlock block = AutomationDesignerControl.CreateBlock(host, serviceProvider);
			if (block == null)
				return null;
			block.Deserialize(navigator, serviceProvider);
			block.Initialize(host, serviceProvider, false);
			Add((GoObject)block);
			return block;
		}

		/// <summary>
		/// Makes the link of one Links element and adds it to the document; the link reads its ports from the
		/// element. A link whose ports cannot be found is not added (null).
		/// </summary>
		public AutomationLink DeserializeLink(XPathNavigator navigator)
		{
			AutomationLink link = new AutomationLink();
			Add(link);
			link.Deserialize(navigator, mServiceProvider);
			if (link.FromPort == null || link.ToPort == null)
			{
				Remove(link);
				Diagnostic.TraceWarning(TraceCategory.SERIALIZATION,
					string.Format("AutomationDocument: link {0} is skipped: its ports were not found.", navigator.GetAttributeValue(PART_ID, null)));
				return null;
			}
			if (link.PartID < 0)
				link.PartID = GetNextPartID();
			return link;
		}

		/// <summary>
		/// Writes a comment (PartID, Position, Size, AnchorPartId, its text) and appends it to the Comments element of
		/// <paramref name="parent"/> (or to <paramref name="parent"/> itself when it has none).
		/// </summary>
		public XmlElement SerializeComment(GoBalloon comment, XmlElement parent, XmlDocument document)
		{
			if (comment == null)
				throw new ArgumentNullException("comment");
			PointConverter pointConverter = new PointConverter();
			SizeConverter sizeConverter = new SizeConverter();

			XmlElement element = document.CreateElement(COMMENT);
			element.SetAttribute(PART_ID, ((comment as IGoIdentifiablePart)?.PartID ?? -1).ToString());
			element.SetAttribute(POSITION, pointConverter.ConvertToInvariantString(Point.Truncate(comment.Position)));
			element.SetAttribute(SIZE, sizeConverter.ConvertToInvariantString(Size.Truncate(comment.Size)));
			element.SetAttribute(ANCHOR_PART_ID, ((comment.Anchor as IGoIdentifiablePart)?.PartID ?? -1).ToString());
			XmlElement text = document.CreateElement(TEXT);
			text.InnerText = comment.Label?.Text ?? string.Empty;
			element.AppendChild(text);

			if (parent != null)
			{
				XmlNode comments = parent.SelectSingleNode(COMMENTS) ?? parent;
				comments.AppendChild(element);
			}
			return element;
		}

		/// <summary>
		/// Makes a comment block of a Comment element.
		/// </summary>
		public GoBalloon DeserializeComment(XPathNavigator navigator)
		{
			IAutomationThemeService themeService = (IAutomationThemeService)mServiceProvider.GetService(typeof(IAutomationThemeService));
			if (themeService == null)
				throw new ServiceNotAvailableException(typeof(IAutomationThemeService));
			CommentBlock comment = new CommentBlock(this, themeService);
			return DeserializeComment(navigator, comment);
		}

		/// <summary>
		/// Reads a Comment element into the given comment: its part id, text, position, size and anchor.
		/// </summary>
		public GoBalloon DeserializeComment(XPathNavigator navigator, GoBalloon comment)
		{
			string partId = navigator.GetAttributeValue(PART_ID, null);
			if (partId == null)
				throw new XmlException("Document comment xml element does not have PartID element.");
			string position = navigator.GetAttributeValue(POSITION, null);
			if (position == null)
				throw new XmlException("Document comment xml element does not have Position element.");

			if (comment is IGoIdentifiablePart part)
				part.PartID = XmlConvert.ToInt32(partId);
			XPathNavigator text = navigator.SelectSingleNavigator(TEXT);
			if (comment.Label != null && text != null)
				comment.Label.Text = text.Value;
			string size = navigator.GetAttributeValue(SIZE, null);
			if (size != null)
				comment.Size = (Size)new SizeConverter().ConvertFromInvariantString(size);
			comment.Position = (Point)new PointConverter().ConvertFromInvariantString(position);

			string anchor = navigator.GetAttributeValue(ANCHOR_PART_ID, null);
			if (anchor != null)
			{
				GoObject anchorObject = FindPartID(XmlConvert.ToInt32(anchor));
				if (anchorObject != null)
					comment.Anchor = anchorObject;
			}
			return comment;
		}
		#endregion

		#region Sub-graphs
		/// <summary>
		/// Whether the objects can be put in one new group: all must stand in the same place (the document or one
		/// group, given back in <paramref name="potentialParent"/>), and links alone make no group.
		/// </summary>
		public bool ObjectsAreValidForSubGraph(GoObject[] objects, ref GoSubGraph potentialParent, bool showMessages)
		{
			potentialParent = null;
			if (objects == null || objects.Length == 0 || objects.All(obj => obj is IGoLink))
				return false;

			GoObject parent = objects[0].Parent;
			foreach (GoObject obj in objects)
			{
				if (obj.Parent != parent || (parent != null && !(parent is GoSubGraph)))
				{
					if (showMessages)
					{
						IMessageService messageService = mServiceProvider?.GetService(typeof(IMessageService)) as IMessageService;
						messageService?.ShowError("The selected objects must all be in the same group to make a group.");
					}
					return false;
				}
			}
			potentialParent = parent as GoSubGraph;
			return true;
		}

		/// <summary>
		/// Gives a new group its look: drawn behind the blocks, expanded.
		/// </summary>
		public void InitSubGraphVisualProperties(GoSubGraph subGraph)
		{
			subGraph.Selectable = true;
			subGraph.Expand();
		}

		/// <summary>
		/// Moves the objects (links that join them included) from where they stand into the group.
		/// </summary>
		public void AddObjectsToSubGraph(GoSubGraph subGraph, GoObject[] objects)
		{
			foreach (GoObject obj in objects)
			{
				if (obj.Parent != null)
					obj.Parent.Remove(obj);
				else
					Remove(obj);
				subGraph.Add(obj);
			}
		}

		/// <summary>
		/// Writes a group (PartID, Text, Expanded, the part ids of its members, its inner groups) to
		/// <paramref name="container"/> (or to <paramref name="parent"/> when one is given).
		/// </summary>
		public XmlElement SerializeSubGraph(GoSubGraph subGraph, XmlElement parent, XmlElement container, XmlDocument document,
			IServiceProvider serviceProvider, bool forCopy)
		{
			XmlElement element = document.CreateElement(SUBGRAPH);
			element.SetAttribute(PART_ID, subGraph.PartID.ToString());
			element.SetAttribute(TEXT, subGraph.Text ?? string.Empty);
			element.SetAttribute(EXPANDED, XmlConvert.ToString(subGraph.IsExpanded));
			foreach (GoObject child in subGraph)
			{
				if (child is GoSubGraph inner)
				{
					SerializeSubGraph(inner, element, container, document, serviceProvider, forCopy);
				}
				else if (child is IGoIdentifiablePart part)
				{
					XmlElement childElement = document.CreateElement(CHILD);
					childElement.SetAttribute(PART_ID, part.PartID.ToString());
					element.AppendChild(childElement);
				}
			}
			(parent ?? container)?.AppendChild(element);
			return element;
		}

		/// <summary>
		/// Makes a group of a SubGraph element, moving in the objects its Child elements name.
		/// </summary>
		public GoSubGraph DeserializeSubGraph(XPathNavigator navigator)
		{
			Group group = new Group(this);
			InitSubGraphVisualProperties(group);
			group.PartID = XmlConvert.ToInt32(navigator.GetAttributeValue(PART_ID, "-1"));
			group.Text = navigator.GetAttributeValue(TEXT, string.Empty);

			List<GoObject> members = new List<GoObject>();
			foreach (XPathNavigator child in Children(navigator))
			{
				if (child.LocalName == SUBGRAPH)
				{
					members.Add(DeserializeSubGraph(child));
				}
				else if (child.LocalName == CHILD)
				{
					GoObject member = FindPartID(XmlConvert.ToInt32(child.GetAttributeValue(PART_ID, "-1")));
					if (member != null)
						members.Add(member);
				}
			}
			AddObjectsToSubGraph(group, members.ToArray());
			if (!XmlConvert.ToBoolean(navigator.GetAttributeValue(EXPANDED, "true")))
				group.Collapse();
			return group;
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (mDisposed)
				return;
			if (disposing)
			{
				foreach (GoObject obj in this.ToList())
				{
					Remove(obj);
					(obj as IDisposable)?.Dispose();
				}
				mOwner = null;
			}
			mDisposed = true;
		}
		#endregion
	}
}
