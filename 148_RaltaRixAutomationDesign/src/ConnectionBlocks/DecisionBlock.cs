/*
 * Defines a diamond-shaped decision node for the automation designer's GoDiagram canvas, plus
 * event-argument types that carry fitting blocks and a cancel flag. The constructor builds a
 * DecisionBlock with a diamond and an editable title. Initialize then binds it to a
 * ConnectableBoolMethod host through InitHost, creates its execution, data, true and false ports
 * with CreatePorts, and positions them with LayoutObjects. InitHost captures the theme and
 * component-change services, and layout, styling and title-change notifications depend on them, so
 * Initialize must run before any of those. Serialize and Deserialize store the title, identity and
 * geometry as simple XML elements. An identity restored by Deserialize lets InitHost find the host
 * by ID when no host is passed.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Reflection;
	using System.Xml.XPath;

	using Northwoods.Go;
	using RaltaRix;
	using RaltaRix.Automation.Extensibility;
	using RaltaRix.Design;
	using RaltaRix.Diagnostics;
	using RaltaRix.Serialization;
	using RaltaRix.TypeManagement;
	using System.ComponentModel;
	using RaltaRix.Utils.Extensions;
	using System.ComponentModel.Design;
	using RaltaRix.Automation.Design.Services;
	using System.Xml;

	/// <summary>
	/// Carries the fitting blocks involved in a removal to event handlers; the constructor stores
	/// the array reference as given.
	/// </summary>
	public class FittingsRemoveEventArgs : EventArgs
	{
		private FittingBlock[] mFittingBlocks;

		public FittingsRemoveEventArgs(FittingBlock[] fittingBlocks)
		{
			mFittingBlocks = fittingBlocks;
		}

		public FittingBlock[] FittingBlocks
		{
			get { return mFittingBlocks; }
		}
	}


	/// <summary>
	/// Adds a Cancel flag that starts false, so it stays false unless some handler sets it.
	/// </summary>
	public class CancelFittingsRemoveEventArgs : FittingsRemoveEventArgs
	{
		private bool mCancel = false;

		public CancelFittingsRemoveEventArgs(FittingBlock[] fittingBlocks)
			: base(fittingBlocks)
		{
		}

		public bool Cancel
		{
			get { return mCancel; }
			set { mCancel = value; }
		}
	}

	/// <summary>
	/// Composite GoDiagram node. The constructor adds the diamond and title; CreatePorts adds the
	/// ports and their labels later, so any member that touches ports assumes Initialize has
	/// already run.
	/// </summary>
	[RaltaRix.Design.RecreateOnUndo(true), SerializeForUndoOnly(true), DesignTimeVisible(false), ObjectExplorer(false)]
	public class DecisionBlock : GoNode, IConnectionBlock, ICustomSerialization, IObjectPosition, IDisposable, IChangeableNameBlock, IComponent, IStyleable
	{
		/// <summary>
		/// Element names shared by Serialize and Deserialize; changing a value stops files saved
		/// with the old name from loading. TOP holds "X" and LEFT holds "Y", and both methods use
		/// the constants, so a round trip stays consistent.
		/// </summary>
		private const string TEXT = "Text";
		private const string CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId";
		private const string PART_ID = "PartID";
		private const string TOP = "X";
		private const string LEFT = "Y";
		private const string WIDTH = "Width";
		private const string HEIGHT = "Height";
		private const string TITLE_TOP = "Title_X";
		private const string TITLE_LEFT = "Title_Y";
		private const string TITLE_WIDTH = "Title_Width";
		private const string TITLE_HEIGHT = "Title_Height";
		private const string DISPLAY_NAME = "DisplayName";
		private const string CAN_EDIT_NAME = "CanEditName";

		private ISite mSite;
		protected GoDiamond mDiamond;
		protected ExtendedGoText mTitle;
		/// <summary>
		/// Set only by CreatePorts; LayoutChildren skips layout until then because LayoutObjects
		/// dereferences every port and label.
		/// </summary>
		protected bool mObjectsCreated = false;
		protected ConnectionPort mExecutionPort;
		protected ConnectionPort mDataPort;
		protected ConnectionPort mTruePort;
		protected ConnectionPort mFalsePort;
		protected GoText mTrueLabel;
		protected GoText mFalseLabel;
		protected ConnectableHost mConnectableHost;
		protected ComponentIdentity mUniqueId;
		protected bool mCanEditName;
		/// <summary>
		/// This service, the provider and the theme service stay null until InitHost runs.
		/// </summary>
		protected IComponentChangeService mComponentChangeService;
		protected IServiceProvider mServiceProvider;
		protected IAutomationThemeService mAutomationThemeService;

		public override RectangleF Bounds
		{
			get
			{
				return base.Bounds;
			}
			set
			{
				// Only a resizable block with a site reports the change to the designer's change
				// service, so change tracking sees the bounds change; otherwise the value is
				// applied without notification.
				if (this.CanResize() && this.Site != null)
				{
					// bracket change between OnChanging and OnChanged notifications
					IComponentChangeService c = this.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
					if (c != null)
					{
						// The "Bounds" descriptor names the changed property; OnComponentChanged
						// is passed null old and new values.
						PropertyDescriptor p = TypeDescriptor.GetProperties(this)["Bounds"];
						c.OnComponentChanging(this, p);

						base.Bounds = value;

						c.OnComponentChanged(this, p, null, null);
					}
					else base.Bounds = value;
				}
				else base.Bounds = value;
			}
		}

		public string FullName
		{
			get { return mTitle.Text; }
		}

		public virtual bool RequiresExecution
		{
			get { return this.ConnectableHost.RequiresExecution; }
		}

		public virtual bool ExecutionConnected
		{
			get
			{
				// True as soon as any incoming automation link is an execution link; false when
				// there are no incoming links.
				return this.IncomingLinks.Any(l => l.IsExecutionLink);
			}
		}

		public ConnectionPort ExecutionPort
		{
			get { return mExecutionPort; }
		}

		public IConnectionPort DataPort
		{
			get { return mDataPort; }
		}

		public string TitleText
		{
			get { return mTitle.Text; }
			set { mTitle.Text = value; }
		}

		/// <summary>
		/// When non-empty, InitHost uses this instead of the host's display name as the title of a
		/// newly created block.
		/// </summary>
		protected string mDefaultName = string.Empty;

		/// <summary> Constructor </summary>
		public DecisionBlock()
		{
			// Create decision block 
			mDiamond = new GoDiamond();
			// The diamond drags the whole node and can't be selected or deleted alone, so clicks
			// and deletes act on the node; UpdateStyle later replaces this brush and pen.
			mDiamond.Shadowed = false;
			mDiamond.Brush = System.Drawing.Brushes.LightBlue;
			mDiamond.Size = new SizeF(100, 100);
			mDiamond.DragsNode = true;
			mDiamond.Pen = Pens.DarkGray;
			mDiamond.Selectable = false;
			mDiamond.Deletable = false;
			Add(mDiamond);

			// Create Name/type/signature text object 
			mTitle = new ExtendedGoText();
			mTitle.Text = "Decision";
			// Centres the title on the 100x100 diamond, at (50,50) from the diamond's origin;
			// LayoutObjects re-centres it after every layout.
			mTitle.Center = mDiamond.Center;
			mTitle.Selectable = false;
			mTitle.DragsNode = true;
			mTitle.Editable = true;
			mTitle.Wrapping = true;
			mTitle.Reshapable = true;
			mTitle.Multiline = true;
			mTitle.Resizable = true;
			mTitle.TransparentBackground = true;
			// Every title edit is reported through mTitle_TextChanged.
			mTitle.TextChanged += new EventHandler(mTitle_TextChanged);
			Add(mTitle);
		}

		/// <summary>
		/// Only raises Disposed; releases nothing itself.
		/// </summary>
		public virtual void Dispose()
		{
			if (Disposed != null)
				Disposed(this, EventArgs.Empty);
		}

		public event EventHandler Disposed;

		#region Serialization methods

		/// <summary>
		/// A port matches when member name, member kind and direction are all equal; no component
		/// identity is compared.
		/// </summary>
		private bool IsSamePort(ConnectionPort port, string memberName, MemberTypes memberType, bool inPort)
		{
			if (port.MemberInfo.Name == memberName &&
				port.MemberInfo.MemberType == memberType &&
				port.InputPort == inPort)
				return true;
			return false;
		}

		public ISite Site
		{
			get { return mSite; }
			set
			{
				// Shortly after having an undo applied, some sites (e.g. desiner transitions) are getting set to 
				// null in addition to us being removed from the designer. To percent any additional problems, we remove
				// and then re-add ourselve to the designer directly from this method. This instance will eventually be
				// destroyed on StartingUndo event if it was the culprit.
				if (mSite != null
					&& value == null
					&& UndoMonitor.UndoInProgress(mSite))
				{
					// The site is cleared before the node is removed from its document; outside an
					// undo, a null or new site is simply stored.
					mSite = null;
					Document.Remove(this);
				}
				else mSite = value;
			}
		}
		#endregion // Serialization methods

		/// <summary>
		/// Reports a change on the parent node rather than on this block, with no member or values;
		/// nothing is reported before InitHost has captured the service.
		/// </summary>
		private void mTitle_TextChanged(object sender, EventArgs e)
		{
			if (mComponentChangeService != null)
				mComponentChangeService.OnComponentChanged(this.ParentNode, null, null, null);
		}

		/// <summary>
		/// Requires all four ports and both labels to exist, and sizes every port offset with the
		/// execution port's width and height.
		/// </summary>
		protected virtual void LayoutObjects()
		{
			// Layout the ports
			float y, x;
			float spacing = mAutomationThemeService.PortSpacing;
			// Method Execution Port
			y = mDiamond.Top + spacing;
			// Example with a 100x100 diamond at (0,0), spacing 4 and a 10x10 port: the execution
			// port goes to (45,4), top centre.
			x = mDiamond.Center.X - mExecutionPort.Width / 2;
			mExecutionPort.Position = new PointF(x, y);

			// Execution True Port
			y = mDiamond.Center.Y - mExecutionPort.Height / 2;
			// Same example: the true port goes to (86,45), at the right corner.
			x = mDiamond.Right - mExecutionPort.Width - spacing;
			mTruePort.Position = new PointF(x, y);

			// Execution False Port
			y = mDiamond.Bottom - mExecutionPort.Height - spacing;
			// Same example: the false port goes to (45,86), at the bottom corner.
			x = mDiamond.Center.X - mExecutionPort.Width / 2;
			mFalsePort.Position = new PointF(x, y);

			// Data In Port
			y = mDiamond.Center.Y - mExecutionPort.Height / 2;
			// Same example: the data port goes to (4,45), at the left corner.
			x = mDiamond.Left + spacing;
			mDataPort.Position = new PointF(x, y);

			// Port labels
			y = mTruePort.Top - mTrueLabel.Height - 2;
			x = mTruePort.Center.X - mTrueLabel.Width / 2;
			mTrueLabel.Position = new PointF(x, y);

			y = mFalsePort.Top - mFalseLabel.Height - 2;
			x = mFalsePort.Center.X - mFalseLabel.Width / 2;
			mFalseLabel.Position = new PointF(x, y);

			// Position title in middle of node
			mTitle.Center = mDiamond.Center;
		}

		/// <summary>
		/// Stores the provider and services, then binds the host either by the object passed in or
		/// by looking up mUniqueId.
		/// </summary>
		protected IConnectableHost InitHost(IConnectableHost connectableHost, IServiceProvider serviceProvider, Type validHostType, bool initialCreate)
		{
			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			mServiceProvider = serviceProvider;

			// The services are fetched before the remaining argument checks, so they are already
			// stored when a later check throws.
			mAutomationThemeService = serviceProvider.GetService<IAutomationThemeService>(true);
			mComponentChangeService = serviceProvider.GetService<IComponentChangeService>(true);

			if (validHostType == null)
				throw new ArgumentNullException("validHostType");

			if (connectableHost == null)
			{
				// A null host can only be resolved by an identity restored earlier, normally by
				// Deserialize; an empty identity or an unknown instance throws.
				if (mUniqueId == ComponentIdentity.Empty)
					throw new NullReferenceException("Connectable and ComponentUniqueId are invalid.");
				IComponentIndexService s = serviceProvider.GetService<IComponentIndexService>(true);
				object o = s.GetInstance(mUniqueId);
				if (o == null)
					throw new NullReferenceException("Could not get connectable host instance from ID: " + mUniqueId);
				// The cast throws InvalidCastException when the indexed object isn't a
				// ConnectableHost.
				mConnectableHost = (ConnectableHost)o;
			}
			else
			{
				// The host must be validHostType or derive from it; Initialize passes
				// ConnectableBoolMethod.
				if (!validHostType.IsAssignableFrom(connectableHost.GetType()))
					throw new InvalidCastException("DecisionBlock can only be used with a Connectable Host of Type - " + validHostType.Name);
				mConnectableHost = (ConnectableHost)connectableHost;
				mUniqueId = mConnectableHost.UniqueId;

				// Apply the current CanEditName value to the title.
				mTitle.Editable = CanEditName;

				// Set the initial name separetely, because we want to honor any settings
				// persisted for this node before overwriting w/ this value. 
				if (initialCreate)
				{
					if (this.DefaultName != string.Empty)
						mTitle.Text = this.DefaultName;
					else mTitle.Text = mConnectableHost.DisplayName;
				}
			}
			return mConnectableHost;
		}

		/// <summary>
		/// Each port is optional, and a null member skips it; a label exists only with its port.
		/// Ports take the host's UniqueId, so InitHost must run first.
		/// </summary>
		protected void CreatePorts(MethodInfo methodInfo, PropertyInfo inputPropInfo, EventInfo trueEventInfo, EventInfo falseEventInfo)
		{
			// Create Method execution port
			if (methodInfo != null)
			{
				mExecutionPort = new ConnectionPort(true, methodInfo, mConnectableHost.UniqueId, mServiceProvider);
				mExecutionPort.DragsNode = true;
				mExecutionPort.Selectable = false;
				// Incoming links attach at the top middle of the execution port; the false port
				// sends its links from its bottom middle.
				mExecutionPort.ToSpot = GoObject.MiddleTop;
				Add(mExecutionPort);
			}

			// Create Execution True Port
			if (trueEventInfo != null)
			{
				mTruePort = new ConnectionPort(false, trueEventInfo, mConnectableHost.UniqueId, mServiceProvider);
				mTruePort.DragsNode = true;
				mTruePort.Selectable = false;
				Add(mTruePort);

				// Create true label
				mTrueLabel = new GoText();
				mTrueLabel.Text = "True";
				mTrueLabel.FontSize = 8;
				mTrueLabel.BackgroundColor = Color.White;
				mTrueLabel.TransparentBackground = true;
				mTrueLabel.DragsNode = false;
				mTrueLabel.Selectable = false;
				Add(mTrueLabel);
			}

			// Create Execution False Port
			if (falseEventInfo != null)
			{
				mFalsePort = new ConnectionPort(false, falseEventInfo, mConnectableHost.UniqueId, mServiceProvider);
				mFalsePort.DragsNode = true;
				mFalsePort.Selectable = false;
				mFalsePort.FromSpot = GoObject.MiddleBottom;
				Add(mFalsePort);

				// Create false label
				mFalseLabel = new GoText();
				mFalseLabel.Text = "False";
				mFalseLabel.FontSize = 8;
				mFalseLabel.BackgroundColor = Color.White;
				mFalseLabel.TransparentBackground = true;
				mFalseLabel.DragsNode = false;
				mFalseLabel.Selectable = false;
				Add(mFalseLabel);
			}

			// Create Data Input port
			if (inputPropInfo != null)
			{
				mDataPort = new ConnectionPort(true, inputPropInfo, mConnectableHost.UniqueId, mServiceProvider);
				mDataPort.DragsNode = true;
				mDataPort.Selectable = false;
				Add(mDataPort);
			}

			// Unblocks LayoutChildren, then applies the theme, which also colours the labels
			// created above.
			mObjectsCreated = true;
			UpdateStyle();
		}

		/// <summary>
		/// Called when a child changes; layout is skipped during initialization and before the
		/// ports exist.
		/// </summary>
		public override void LayoutChildren(GoObject childchanged)
		{
			// Don't layout until after first time resize
			if (this.Initializing || !mObjectsCreated)
				return;

			base.LayoutChildren(childchanged);
			LayoutObjects();
		}

		#region IConnectionBlock Members

		public IConnectionPort DefaultExecutionOutPort
		{
			// No single default outgoing execution port; outcomes leave through the true or false
			// port.
			get { return null; }
		}

		public IConnectionPort DefaultExecutionInPort
		{
			get { return mExecutionPort; }
		}

		public virtual bool PreferDirectDataAssignment
		{
			get { return false; }
		}

		public virtual bool WillExecute
		{
			get
			{
				// Casts each source link to AutomationLink and returns true on the first one with
				// ExecutionLink set.
				foreach (AutomationLink l in SourceLinks)
				{
					if (l.ExecutionLink) return true;
				}
				return false;
			}
		}

		public virtual void OnRemove()
		{
		}

		public virtual void EnableKeyExceptionHandling()
		{
			// Not Implemented.
		}

		public ConnectableHost ConnectableHost
		{
			get { return mConnectableHost; }
		}

		public IConnectableHost Connectable
		{
			get { return mConnectableHost; }
		}

		public ComponentIdentity ConnectableUniqueId
		{
			get { return mUniqueId; }
		}

		public bool CanEditName
		{
			get { return mCanEditName; }
			set { mCanEditName = value; }
		}

		public string DefaultName
		{
			get { return mDefaultName; }
			set { mDefaultName = value; }
		}

		public object GetObjectToSelect()
		{
			return mConnectableHost;
		}

		public void Resync()
		{
			// Not Implemented.
		}

		/// <summary>
		/// Returns the first port in Ports that matches by name, member kind and direction, or
		/// null; memberComponentId isn't used.
		/// </summary>
		public IConnectionPort GetPort(string memberName, MemberTypes memberType, bool inPort,
			ComponentIdentity memberComponentId)
		{
			ConnectionPort aPort = null;

			foreach (ConnectionPort p in this.Ports)
			{
				if (IsSamePort(p, memberName, memberType, inPort))
				{
					aPort = p;
					break;
				}
			}

			return aPort;
		}
		#endregion

		#region IChangeableNameBlock Members

		public void StartRenaming()
		{
			// Activate edit mode on the text
			mTitle.StartEditing();
		}

		#endregion

		#region ConnectionBlocksIBlock Members
		/// <summary>
		/// Runs InitHost, CreatePorts and LayoutObjects in that order. The host needs at least one
		/// header fitting; a body fitting is optional.
		/// </summary>
		public virtual void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
		{
			Type validHostType = typeof(ConnectableBoolMethod);
			InitHost(connectableHost, serviceProvider, validHostType, initialCreate);

			PropertyInfo inputPropInfo = null;
			// A data port is made only when the first body fitting's InMember is a property;
			// otherwise mDataPort stays null.
			if (mConnectableHost.BodyFittings.Count > 0 &&
				mConnectableHost.BodyFittings[0].InMember is PropertyInfo)
				inputPropInfo = mConnectableHost.BodyFittings[0].InMember as PropertyInfo;

			MethodInfo methodInfo = mConnectableHost.HeaderFittings[0].InMember as MethodInfo;
			// The outcome events are looked up on ConnectableBoolMethod itself, not on the host's
			// runtime type; GetEvent returns null for a missing name, and CreatePorts then skips
			// that port.
			EventInfo trueEventInfo = validHostType.GetEvent("SolvedTrue");
			EventInfo falseEventInfo = validHostType.GetEvent("SolvedFalse");
			CreatePorts(methodInfo, inputPropInfo, trueEventInfo, falseEventInfo);

			// Layout is called directly because LayoutChildren skipped every call made before
			// mObjectsCreated was set.
			LayoutObjects();
		}

		/// <summary>
		/// OfType drops links that aren't automation links; IncomingLinks and OutgoingLinks filter
		/// source and destination links the same way.
		/// </summary>
		public IEnumerable<IAutomationLink> ConnectedLinks => this.Links.OfType<IAutomationLink>();

		public IEnumerable<IAutomationLink> IncomingLinks => this.SourceLinks.OfType<IAutomationLink>();

		public IEnumerable<IAutomationLink> OutgoingLinks => this.DestinationLinks.OfType<IAutomationLink>();

		public virtual void SetHighlight(HighlightType highlightType)
		{
			// Not Implemented.
		}

		public virtual void Unhighlight()
		{
			// Not Implemented.
		}

		public IEnumerable<IConnectionPort> GetPorts()
		{
			// ToList copies the current children first, so later child changes don't affect the
			// enumeration.
			return this.ToList().OfType<IConnectionPort>();
		}

		#endregion

		#region ICustomSerialization Members

		/// <summary>
		/// The title text is written twice, under TEXT and DISPLAY_NAME; Deserialize reads only
		/// DISPLAY_NAME. Floats use invariant culture, so 12.5 is always written as "12.5".
		/// </summary>
		public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
		{
			XmlElement nodeElement = document.CreateElement(name);
			var floatConverter = new SingleConverter();

			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, TEXT, mTitle.Text));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, CONNECTABLE_UNIQUE_ID, ConnectableUniqueId));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, PART_ID, PartID));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, TOP, floatConverter.ConvertToInvariantString(mDiamond.Top)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, LEFT, floatConverter.ConvertToInvariantString(mDiamond.Left)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, WIDTH, floatConverter.ConvertToInvariantString(mDiamond.Width)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, HEIGHT, floatConverter.ConvertToInvariantString(mDiamond.Height)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, TITLE_TOP, floatConverter.ConvertToInvariantString(mTitle.Top)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, TITLE_LEFT, floatConverter.ConvertToInvariantString(mTitle.Left)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, TITLE_WIDTH, floatConverter.ConvertToInvariantString(mTitle.Width)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, TITLE_HEIGHT, floatConverter.ConvertToInvariantString(mTitle.Height)));
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, DISPLAY_NAME, mTitle.Text));
			// The saved editable state comes from the title's Editable, not from mCanEditName.
			nodeElement.AppendChild(ConnectionBlock.CreateSimpleElement(document, CAN_EDIT_NAME, mTitle.Editable.ToString()));

			return nodeElement;
		}

		/// <summary>
		/// Each element is optional; a missing element or Value attribute leaves that setting
		/// alone, except size and position, which fall back to 0.
		/// </summary>
		public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			XPathNavigator node;
			string val;
			var floatConverter = new SingleConverter();

			node = SerializationHelper.SelectSingleNavigator(navigator, CONNECTABLE_UNIQUE_ID);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
					mUniqueId = new ComponentIdentity(val);
			}

			node = SerializationHelper.SelectSingleNavigator(navigator, PART_ID);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				// Convert.ToInt32 throws on non-numeric text; there is no fallback here.
				if (val != null)
					PartID = Convert.ToInt32(val);
			}

			node = SerializationHelper.SelectSingleNavigator(navigator, DISPLAY_NAME);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
					mTitle.Text = val;
			}

			// Without WIDTH, HEIGHT, TOP or LEFT, the diamond becomes 0 wide or high, or sits at 0
			// on that axis.
			float width = 0;
			float height = 0;
			float top = 0;
			float left = 0;

			node = SerializationHelper.SelectSingleNavigator(navigator, WIDTH);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						width = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						// Falls back to the current culture, which accepts text such as "12,5"
						// saved under a comma-decimal culture; if that also fails, the exception
						// propagates.
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						width = (float)floatConverter.ConvertFromString(val);
					}
				}
			}
			node = SerializationHelper.SelectSingleNavigator(navigator, HEIGHT);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						height = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						height = (float)floatConverter.ConvertFromString(val);
					}
				}
			}
			// The diamond is sized here and positioned later, once TOP and LEFT have been read.
			mDiamond.Width = width;
			mDiamond.Height = height;

			// A TITLE_WIDTH element without a Value attribute gets a width measured from the title
			// text; without the element, the width is left unchanged.
			node = SerializationHelper.SelectSingleNavigator(navigator, TITLE_WIDTH);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						mTitle.Width = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						mTitle.Width = (float)floatConverter.ConvertFromString(val);
					}
				}
				else
				{
					// Valid for first time blocks created prior to release #2
					mTitle.Width = ConnectionBlock.GetTextWidth(mTitle.Text, mTitle.Font);
				}
			}
			node = SerializationHelper.SelectSingleNavigator(navigator, TOP);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						top = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						top = (float)floatConverter.ConvertFromString(val);
					}
				}
			}
			node = SerializationHelper.SelectSingleNavigator(navigator, LEFT);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						left = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						left = (float)floatConverter.ConvertFromString(val);
					}
				}
			}
			// PointF takes left then top, pairing the values with the elements Serialize wrote
			// from the diamond's Left and Top.
			mDiamond.Position = new PointF(left, top);

			// Title Bar
			node = SerializationHelper.SelectSingleNavigator(navigator, TITLE_TOP);
			// The title is placed after the diamond, with the same invariant-then-current-culture
			// parsing.
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						mTitle.Top = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						mTitle.Top = (float)floatConverter.ConvertFromString(val);
					}
				}
			}
			node = SerializationHelper.SelectSingleNavigator(navigator, TITLE_LEFT);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
				{
					try
					{
						mTitle.Left = (float)floatConverter.ConvertFromInvariantString(val);
					}
					catch (Exception ex)
					{
						Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, string.Format("Formatting problem likely due to older design file format: {0}", ex.Message));
						mTitle.Left = (float)floatConverter.ConvertFromString(val);
					}
				}
			}

			// CanEditName
			node = SerializationHelper.SelectSingleNavigator(navigator, CAN_EDIT_NAME);
			if (node != null)
			{
				val = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (val != null)
					mTitle.Editable = Convert.ToBoolean(val);
			}

			// Reports the node's current bounds after the diamond and title have been moved and
			// resized.
			OnBoundsChanged(this.Bounds);
		}

		#endregion

		#region UpdateStyle Methods
		/// <summary>
		/// Needs the theme service from InitHost. It replaces the constructor's brush and pen and
		/// makes a new Pen on each call.
		/// </summary>
		public virtual void UpdateStyle()
		{
			mDiamond.BrushColor = mAutomationThemeService.MethodHeaderColor;
			mDiamond.Pen = new Pen(mAutomationThemeService.GeneralBorderColor, (float)mAutomationThemeService.GeneralBorderWidth);

			// Set the port label colors that didn't get set for the real ports
			if (mFalseLabel != null)
				mFalseLabel.TextColor = mAutomationThemeService.GeneralTextColor;
			if (mTrueLabel != null)
				mTrueLabel.TextColor = mAutomationThemeService.GeneralTextColor;
		}
		#endregion

		#region IObjectPosition Members

		/// <summary>
		/// These explicit implementations forward to the inherited GoNode geometry, so interface
		/// callers get the whole node's extent rather than the diamond's.
		/// </summary>
		float IObjectPosition.Left
		{
			get
			{
				return base.Left;
			}
			set
			{
				base.Left = value;
			}
		}

		float IObjectPosition.Top
		{
			get
			{
				return base.Top;
			}
			set
			{
				base.Top = value;
			}
		}

		float IObjectPosition.Right
		{
			get
			{
				return base.Right;
			}
			set
			{
				base.Right = value;
			}
		}

		float IObjectPosition.Bottom
		{
			get
			{
				return base.Bottom;
			}
			set
			{
				base.Bottom = value;
			}
		}

		float IObjectPosition.Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		float IObjectPosition.Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
			}
		}

		#endregion
	}
}
