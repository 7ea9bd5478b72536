/*
 * Draws a ParallelProcess on the automation canvas as a node with an execution input, a Completed
 * output, and one output port per dynamic event of the process. Each dynamic output has a minus
 * button, and a single plus button adds another output. Initialize must run first: it binds the
 * process, creates the fixed ports and the add button, then lays out. Layout(float) is the only
 * place that creates ports for new outputs; it stacks them top to bottom and grows the block's
 * height to fit. The add and remove handlers change the process's outputs and re-run layout, and
 * three hashtables keep port, button and output name in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.XPath;
using RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Controls;
using RaltaRix.Controls.Threading;
using Northwoods.Go;
using RaltaRix.ComponentModel;
using RaltaRix.Automation.Debugging;

namespace RaltaRix.Controls.Design.ConnectionBlocks
{
	/// <summary>
	/// Represents the connection block associated with a ParallelProcess control.
	/// </summary>		/// <!-- RaltaRixAutomationDocumentation -->
	/// <RaltaRixAutomationVisual BlockType="NodeWithExecution" Width="300" Height="180">
	/// <Control>ParallelProcess</Control>
	/// <Ports>
	/// <Input>
	/// <Port MemberName="DoWork" DisplayOrder="0" />
	/// </Input>
	/// <Output>
	/// <Port MemberName="&lt;OutputNames&gt;" DisplayOrder="0" />
	/// <Port MemberName="Completed" DisplayOrder="10" />
	/// </Output>
	/// </Ports>
	/// </RaltaRixAutomationVisual>
	public class ParallelProcessBlock : BaseBlock, IParallelProcessBlock, IConnectionBlock, ICustomSerialization, IObjectPosition, IDisposable, IChangeNotificationStatus, IStyleable
	{
		private ConnectionPort mInputPort;
		private ConnectionPort mCompletedPort;
		/// <summary>
		/// Assigned only in Initialize; Layout, AddOutput, GetLastOutputPort, SetTimeout and the
		/// remove handler all dereference it, so none of them may run before Initialize or after
		/// Dispose clears it.
		/// </summary>
		private ParallelProcess mParallelProcess;

		//our ever changing port collection to hold dynamic outputs
		private Hashtable mPortFromOutputName = new Hashtable();

		/// <summary>
		/// Created in Initialize rather than in the constructor; Layout positions it below the last
		/// dynamic output, which is another reason Layout needs Initialize to have run.
		/// </summary>
		private ImageButton mAddButton;

		//hashtable for storing the removebuttons by the name of the outputport it is assoc with
		private Hashtable mRemoveButtonFromOutputName = new Hashtable();

		//hashtable to allow a reverse lookup from the remove button so we can remove the port
		private Hashtable mPortFromRemoveButton = new Hashtable();

		/// <summary>
		/// These two images are shared by every remove button Layout creates, so they are loaded
		/// once here and each new button reuses them.
		/// </summary>
		private Bitmap mMinusUpImage;
		private Bitmap mMinusDownImage;
		/// <summary>
		/// Initialize throws if this service is missing; UpdateStyle reads the block's colours and
		/// corner rounding from it.
		/// </summary>
		private IAutomationThemeService mAutomationThemeService;

		//componentuniqueId
		private ComponentIdentity mUniqueId = ComponentIdentity.Empty;

		//the image to display in the middle of the control
		private GoImage mImage = new GoImage();

		/// <summary>
		/// Kept from Initialize so that ports created later in Layout get the same provider as the
		/// fixed ports.
		/// </summary>
		private IServiceProvider mServiceProvider;

		//flag to suppress events being raised
		private bool mSuppressChangeEvents = true;

		public ParallelProcessBlock()
		{
			// Starting size only; Layout keeps this width but recomputes the height from the ports
			// it places.
			mRect.Width = 100;
			mRect.Height = 100;

			mMinusUpImage = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.MinusUp.bmp") as Bitmap;
			mMinusDownImage = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.MinusDown.bmp") as Bitmap;

			Bitmap bitmap = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.ConnectionBlocks.ParallelProcessBlock.bmp") as Bitmap;
			//make the black pixels transparent
			bitmap = ImageHelper.MakeTransparent(bitmap) as Bitmap;

			mImage.Image = bitmap;
			mImage.Selectable = false;  //make the image not selectable - we dont need to select it and that way we get rid of the selection handles
			mImage.DragsNode = true;  //allow image to drag the node - this will select it, and drag it
			// Added in the constructor, so the image exists before any port; Layout later centers
			// it vertically and puts it 7 units right of the input port.
			Add(mImage);
		}
		/// <summary>
		/// Only drops the process reference; ports, buttons and lookup tables stay in place, and
		/// members that use the process must not be called afterwards.
		/// </summary>
		public void Dispose()
		{
			//clear references
			mParallelProcess = null;
		}

		/// <summary>
		/// Returns the current width, so the block keeps whatever width it has instead of being
		/// sized to its content.
		/// </summary>
		public override float GetBestWidth()
		{
			return Width;
		}

		public override void Layout(float width)
		{
			// Worked stack with mRect.Top at 0 and remove buttons of height h: the first row's top
			// is 10, the second is 10 + h + 12, the add button goes at 10 + 2h + 24, and the
			// Completed port's top is 15 below that.
			float top = mRect.Top + 10;
			//iterate the dynamic output ports and move them around
			foreach (EventInfo eventInfo in mParallelProcess.DynamicMembers.GetEvents())
			{
				ConnectionPort port = mPortFromOutputName[eventInfo.Name] as ConnectionPort;
				ImageButton removeButton = (ImageButton) mRemoveButtonFromOutputName[eventInfo.Name];

				if (port == null)
				{
					port = new ConnectionPort(false, eventInfo, mParallelProcess.InstanceUniqueId, mServiceProvider);
					Add(port);
					mPortFromOutputName.Add(eventInfo.Name, port);

					removeButton = new ImageButton(mMinusUpImage, mMinusDownImage);
					removeButton.Action += new GoInputEventHandler(removeButton_Action);
					Add(removeButton);
					mRemoveButtonFromOutputName.Add(eventInfo.Name, removeButton);
					mPortFromRemoveButton.Add(removeButton, port);
				}
				// The button sets the row's vertical position and the port is centered on it. The
				// next two lines then change only the horizontal placement: the port is
				// right-aligned 3 units inside the edge, and the button sits 3 units to its left.
				removeButton.Top = top;
				port.Center = removeButton.Center;

				port.Right = mRect.Right - PORT_BUFFER;
				removeButton.Right = port.Left - PORT_BUFFER;

				top = removeButton.Bottom + PORT_SPACING;
			}

			//right justify the add button
			mAddButton.Right = mRect.Right - PORT_BUFFER - PORT_BUFFER;
			// The add button takes the place where the next output row would go, so it always
			// follows the last output; it is right-aligned 6 units inside the edge.
			mAddButton.Top = top;

			//place the complete port
			mCompletedPort.Center = mRect.Center;  //set the left position
			// Setting Center first fixes the horizontal centering; setting Top then overrides only
			// the vertical position.
			mCompletedPort.Top = top + BOTTOM_MARGIN;  //set the top

			//resize the connection block
			mRect.Height = mCompletedPort.Bottom - mRect.Top + PORT_BUFFER;

			//place the input port
			mInputPort.Center = mRect.Center;
			// The input port is vertically centered on the block after its height has been
			// recomputed, so this step must come after the resize. Left then pins the port 3 units
			// inside the left edge.
			mInputPort.Left = mRect.Left + PORT_BUFFER;

			//place the image
			mImage.Center = mRect.Center;
			mImage.Left = mInputPort.Right + 7; 
		}

		/// <summary>
		/// The output is added to the process first and layout runs after it, because Layout(float)
		/// is what creates the port and remove button for the new event.
		/// </summary>
		public void AddOutput()
		{
			mParallelProcess.AddOutput();
			Layout();
		}

		public IConnectionPort GetCompletePort()
		{
			return mCompletedPort;
		}

		/// <summary>
		/// These are the values of a hashtable, so their order is unspecified and need not match
		/// the top-to-bottom layout order.
		/// </summary>
		public IEnumerable<IConnectionPort> GetOutputPorts()
		{
			return mPortFromOutputName.Values.Cast<IConnectionPort>();
		}

		/// <summary>
		/// Takes the last event the process reports. Enumerable.Last throws
		/// InvalidOperationException when there are no events, and the result is null if Layout has
		/// not yet made a port for that event.
		/// </summary>
		public IConnectionPort GetLastOutputPort()
		{
			string name = mParallelProcess.DynamicMembers.GetEvents().Last().Name;
			return mPortFromOutputName[name] as IConnectionPort;
		}
		
		public void SetTimeout(int timeout)
		{
			mParallelProcess.Timeout=timeout;
		}

		#region internal functions
		private void mAddButton_Action(object sender, GoInputEventArgs e)
		{
			AddOutput();
		}

		/// <summary>
		/// Reverses what Layout set up for one output. The process drops the event, the button and
		/// port leave the node, and all three lookup tables lose their entries before layout closes
		/// the gap. The sender must be a button that Layout registered, otherwise an exception is
		/// thrown.
		/// </summary>
		private void removeButton_Action(object sender, GoInputEventArgs e)
		{
			if(sender == null)
				throw new ArgumentNullException("sender");

			if (sender is GoButton == false)
				throw new InvalidCastException("Sender must by of type GoButton.");

			GoButton removeButton = (GoButton) sender;
			ConnectionPort port = mPortFromRemoveButton[removeButton] as ConnectionPort;

			if (port == null)
				throw new NullReferenceException("Could not find Connection Port associated with RemoveButton");

			//remove the output from parallel process
			mParallelProcess.RemoveOutput(port.MemberInfo.Name);

			//remove the button/port
			Remove(removeButton);
			// The port object is still held in the local after it is removed from the node, so its
			// member name remains available for the lookup cleanup below.
			Remove(port);

			//remove our hash lookups
			mPortFromOutputName.Remove(port.MemberInfo.Name);
			mPortFromRemoveButton.Remove(removeButton);
			mRemoveButtonFromOutputName.Remove(port.MemberInfo.Name);

			Layout();
		}
		#endregion
		#region IConnectionBlock Members

		public IConnectionPort DefaultExecutionOutPort
		{
			get { return this.mCompletedPort; }
		}

		public IConnectionPort DefaultExecutionInPort
		{
			get { return this.mInputPort; }
		}

		public virtual bool PreferDirectDataAssignment
		{
			get
			{
				return false;
			}
		}

		public  bool RequiresExecution
		{
			get { return ConnectableHost.RequiresExecution; }
		}

		/// <summary>
		/// True when any incoming link is an execution link; WillExecute tests the same SourceLinks
		/// through AutomationLink.ExecutionLink.
		/// </summary>
		public bool ExecutionConnected
		{
			get
			{
				return IncomingLinks.Any(l => l.IsExecutionLink);
			}
		}

		public bool IsBlueDotBlock { get; set; }

		public virtual bool WillExecute
		{
			get
			{
				foreach(AutomationLink link in this.SourceLinks)
					if(link.ExecutionLink)
						return true;

				return false;
			}
		}

		public void DebugInitialize()
		{
		}

		public void SetDebugText(string memberName, string text, EvalResult evalResult)
		{
			//not supported
		}

		public void OnRemove()
		{
		}

		public void EnableKeyExceptionHandling()
		{
		}

		/// <summary>
		/// Collects every child of the node that is a port, which covers the fixed ports and all
		/// dynamic outputs but not the buttons or the image.
		/// </summary>
		public IEnumerable<IConnectionPort> GetPorts()
		{
			return this.ToList().OfType<IConnectionPort>();
		}

		/// <summary>
		/// The input side answers only to "DoWork". On the output side, the Completed name maps to
		/// the fixed port and any other name goes to the dynamic table. An unknown name returns
		/// null.
		/// </summary>
		public IConnectionPort GetPort(string memberName, MemberTypes memberType, bool inPort, RaltaRix.Design.ComponentIdentity memberComponentId)
		{
			ConnectionPort port = null;

			if (inPort)
			{
				if (memberName == "DoWork")
				{
					port = mInputPort;
				}
			}
			else
			{
				if (memberName == ParallelProcess.COMPLETED_EVENT_NAME)
				{
					port = mCompletedPort;
				}
				else
				{
					port = mPortFromOutputName[memberName] as ConnectionPort;
				}
			}
			return port;
		}

		public string FullName
		{
			get { return string.Empty; }
		}

		#endregion


		#region IInitializable Members

		public void Initialize(IConnectableHost connectableHost, System.IServiceProvider serviceProvider, bool initialCreate)
		{
			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			mServiceProvider = serviceProvider;
			mAutomationThemeService = serviceProvider.GetService(typeof(IAutomationThemeService)) as IAutomationThemeService;
			if (mAutomationThemeService == null)
				throw new ServiceNotAvailableException(typeof(IAutomationThemeService));

			IComponentIndexService componentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;

			if (componentIndexService == null)
				throw new ServiceNotAvailableException(typeof(IComponentIndexService));

			// A null host means the block is being restored: the id read by Deserialize is
			// resolved through the component index, and an empty id throws. In both cases the host
			// must be a ParallelProcess, and this check also rejects a null lookup result.
			if (connectableHost == null)
			{
				if (mUniqueId == ComponentIdentity.Empty)
				{
					throw new NullReferenceException("Connectable and ComponentUniqueId are invalid.");
				}
				connectableHost = componentIndexService.GetInstance(mUniqueId) as IConnectableHost;
			}

			if (connectableHost is ParallelProcess == false)
			{
				throw new InvalidCastException("ConnectableHost must be of type ParallelProcess");
			}

			// The id is then refreshed from the instance, so ConnectableUniqueId and the ports
			// agree with it even when a host was passed in directly.
			mParallelProcess = connectableHost as ParallelProcess;
			//if we have an instance then set the uniqueId
			mUniqueId = ExtendedProperty.GetUniqueId(mParallelProcess);

			//create the input port
			MethodInfo methodInfo = mParallelProcess.GetType().GetMethod("DoWork");
			mInputPort = new ConnectionPort(true, methodInfo, mUniqueId, serviceProvider);
			Add(mInputPort);

			//create the completed port
			EventInfo eventInfo = mParallelProcess.GetType().GetEvent(ParallelProcess.COMPLETED_EVENT_NAME);
			mCompletedPort = new ConnectionPort(false, eventInfo, mUniqueId, serviceProvider);
			// Completed links leave from the bottom middle of the port, which matches its
			// placement at the foot of the block.
			mCompletedPort.FromSpot = GoObject.MiddleBottom;
			Add(mCompletedPort);

			//create the add button
			Bitmap upImage = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.PlusUp.ico") as Bitmap;
			Bitmap downImage = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.PlusDown.ico") as Bitmap;
			mAddButton = new ImageButton(upImage, downImage);
			mAddButton.Tooltip = "Add parameter";
			mAddButton.Action += new GoInputEventHandler(mAddButton_Action);
			Add(mAddButton);

			// Layout runs only after every fixed child exists, because it positions the add button
			// and both fixed ports; UpdateStyle needs the theme service fetched above.
			Layout();

			UpdateStyle();
		}

		public void Resync()
		{
			//do nothing
		}

		#endregion

		#region IConnectionBlock
		public ComponentIdentity ConnectableUniqueId
		{
			get { return ExtendedProperty.GetUniqueId(this.mParallelProcess); }
		}

		public ConnectableHost ConnectableHost
		{
			get { return this.mParallelProcess; }
		}

		public IConnectableHost Connectable
		{
			get { return this.mParallelProcess as IConnectableHost; }
		}

		/// <summary>
		/// The backing field starts true and nothing in this class changes it, so this always
		/// reports true.
		/// </summary>
		public bool SuppressChangeEvents
		{
			get { return this.mSuppressChangeEvents; }
		}


		public void StartRenaming()
		{
			//not implemented
		}

		public IEnumerable<IAutomationLink> ConnectedLinks
		{
			get
			{
				return this.Links.OfType<IAutomationLink>();
			}
		}

		public IEnumerable<IAutomationLink> IncomingLinks
		{
			get
			{
				return this.SourceLinks.OfType<IAutomationLink>();
			}
		}

		public IEnumerable<IAutomationLink> OutgoingLinks
		{
			get
			{
				return this.DestinationLinks.OfType<IAutomationLink>();
			}
		}

		public virtual void SetHighlight(HighlightType highlightType)
		{
			//not supported
		}

		public virtual void Unhighlight()
		{
			//not supported
		}
		#endregion
		#region ICustomSerialization Members

		/// <summary>
		/// Stores only the identity, part id and position; output ports are rebuilt by Layout from
		/// the process's dynamic events. Coordinates go through Convert.ToInt32, which rounds half
		/// to even, so 10.5 becomes 10 and 11.5 becomes 12.
		/// </summary>
		public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
		{
			XmlElement element = document.CreateElement(name);

			element.AppendChild(ConnectionBlock.CreateSimpleElement(document, CONNECTABLE_UNIQUE_ID, ConnectableUniqueId));
			element.AppendChild(ConnectionBlock.CreateSimpleElement(document, PART_ID, PartID));
			element.AppendChild(ConnectionBlock.CreateSimpleElement(document, LEFT, Convert.ToInt32(Position.X)));
			element.AppendChild(ConnectionBlock.CreateSimpleElement(document, TOP, Convert.ToInt32(Position.Y)));

			return element;
		}

		/// <summary>
		/// Every element is optional. A missing element or Value attribute leaves the current id or
		/// PartID unchanged and the coordinate at zero, while a non-numeric value makes
		/// Convert.ToInt32 throw FormatException. Initialize resolves the id read here when it is
		/// given a null host.
		/// </summary>
		public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			XPathNavigator node = SerializationHelper.SelectSingleNavigator(navigator, CONNECTABLE_UNIQUE_ID);
			string value;

			if (node != null)
			{
				value = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (value != null)
					mUniqueId = new ComponentIdentity(value);
			}
			node = SerializationHelper.SelectSingleNavigator(navigator, PART_ID);
			if (node != null)
			{
				value = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (value != null)
					PartID = Convert.ToInt32(value);
			}

			int left = 0;
			int top = 0;

			node = SerializationHelper.SelectSingleNavigator(navigator, TOP);
			if (node != null)
			{
				value = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (value != null)
					top = Convert.ToInt32(value);
			}
			node = SerializationHelper.SelectSingleNavigator(navigator, LEFT);
			if (node != null)
			{
				value = SerializationHelper.GetAttributeValue(node, "Value", null);
				if (value != null)
					left = Convert.ToInt32(value);
			}

			Position = new PointF(left, top);
		}
		/// <summary>
		/// Layout spacing: 3 units between ports, buttons and edges, 12 units between output rows,
		/// and 15 units above the Completed port.
		/// </summary>
		private const int PORT_BUFFER = 3;
		private const int PORT_SPACING = 12;
		private const int BOTTOM_MARGIN = 15;
        /// <summary>
        /// Element names shared by Serialize and Deserialize; changing one of them stops stored
        /// layouts from being read back.
        /// </summary>
        private const string CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId";
        private const string PART_ID = "PartID";
        private const string LEFT = "Left";
        private const string TOP = "Top";
		#endregion
		#region IStyleable Members

		/// <summary>
		/// Updates the area the match the current Automation Theme.
		/// </summary>
		public void UpdateStyle()
		{
			// Uses the same radius at all four corners. This dereferences the theme service, so it
			// only works after Initialize.
			SetCorners(mAutomationThemeService.RoundCorners, mAutomationThemeService.RoundCorners, mAutomationThemeService.RoundCorners, mAutomationThemeService.RoundCorners);

			this.mBackColor = mAutomationThemeService.MethodHeaderColor;
			this.mBorderColor = mAutomationThemeService.GeneralBorderColor;
		}
		#endregion
		#region IObjectPosition Members

        /// <summary>
        /// Forwards to the node's own bounds properties, so callers using IObjectPosition move and
        /// size the whole node.
        /// </summary>
        float IObjectPosition.Left
        {
            get { return Left; }
            set { Left = value; }
        }

        float IObjectPosition.Top
        {
            get { return Top; }
            set { Top = value; }
        }

        float IObjectPosition.Right
        {
            get { return Right; }
            set { Right = value; }
        }

        float IObjectPosition.Bottom
        {
            get { return Bottom; }
            set { Bottom = value; }
        }

        float IObjectPosition.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        float IObjectPosition.Height
        {
            get { return Height; }
            set { Height = value; }
        }
		#endregion
	}
}
