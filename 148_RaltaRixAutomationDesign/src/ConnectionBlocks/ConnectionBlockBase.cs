/*
 * Provides the shared behaviour of a node on the automation design surface that stands for one
 * connectable host. It resolves that host through the component index service, saves and restores
 * the host's id, its part id and its position as XML, and reports resizes to the designer.
 * Deserialize can run first, and it only stores the id. Initialize must then be called, and when
 * it gets a null host it looks the host up by that stored id. Link queries are built on the node's
 * source and destination links, filtered to automation links. Subclasses supply the ports, the
 * full name and the default execution in and out ports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.XPath;

using Northwoods.Go;

using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using IServiceProvider=System.IServiceProvider;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    [
    DesignTimeVisible(false),
    TypeManagement.ObjectExplorer(false),
    Serialization.SerializeForUndoOnly(true)
    ]
    /// <summary>
    /// The base class for a connection block.
    /// </summary>
    public abstract class ConnectionBlockBase :
        
        GoNode,
        
        IConnectionBlock
        
    {
        #region Constructor

        protected ConnectionBlockBase() :
            base()
        { }

        #endregion
        
        #region Fields

        /// <summary>
        /// Set only by Initialize and null until then, so ConnectableHost, Connectable and
        /// RequiresExecution all depend on Initialize having run.
        /// </summary>
        private ConnectableHost mConnectableHost;

        /// <summary>
        /// Fetched from the service provider in Initialize, which throws if the service is absent;
        /// it is then used to find the host by id.
        /// </summary>
        private IComponentIndexService mComponentIndexService;

        private ISite mSite;
        
        /// <summary>
        /// Starts as Empty. Deserialize may fill it from XML before Initialize runs, and Initialize
        /// always replaces it with the resolved host's UniqueId.
        /// </summary>
        private ComponentIdentity mUniqueId = ComponentIdentity.Empty;

        #endregion

        #region Constants

        /// <summary>
        /// Element names written by Serialize and read back by Deserialize; both sides use these
        /// same constants, so renaming one changes the stored format for both.
        /// </summary>
        private const string
			CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId",
			PART_ID = "PartID",
			LEFT = "Left",
			TOP = "Top";

        #endregion

		public abstract IConnectionPort DefaultExecutionOutPort
		{
			get;
		}
		public abstract IConnectionPort DefaultExecutionInPort
		{
			get;
		}

        public abstract string FullName
        {
            get;
        }

        /// <summary>
        /// This method should be overridden to return the proper port for
        /// linking purposes.
        /// </summary>
        public abstract IConnectionPort GetPort(string memberName, MemberTypes memberType,
                                                bool inPort,
                                                ComponentIdentity memberComponentId);

        #region IDisposable Members

        public event EventHandler Disposed;

        /// <summary>
        /// Only raises Disposed; nothing else is released here.
        /// </summary>
        public virtual void Dispose()
        {
            if(Disposed != null)
                Disposed(this, EventArgs.Empty);
        }

        #endregion

        public override System.Drawing.RectangleF Bounds
        {
            get
            {
                return base.Bounds;
            }
            // The change is wrapped in OnComponentChanging and OnComponentChanged with the Bounds
            // property descriptor, so the designer's change service can record it. When the block
            // cannot resize, has no site or the service is missing, the bounds are still set, just
            // without any notification.
            set
			{
				if(CanResize() && Site != null)
				{
					IComponentChangeService service = 
                        Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

					if (service != null)
					{
						PropertyDescriptor pd = TypeDescriptor.GetProperties(this)["Bounds"];
						service.OnComponentChanging(this, pd);

						base.Bounds = value;

						service.OnComponentChanged(this, pd, null, null);

						return;
					}
                }
                base.Bounds = value;
            }
        }
        /// <summary>
        /// Remove links we specifically added due to connection pointers since we don't serialize the link back.
        /// </summary>
        public override bool Remove(GoObject obj)
        {
            ConnectionPort port = obj as ConnectionPort;

            if(port != null)
            {
                // Each link attached to a port being removed is taken out of the document first;
                // the base call then removes the port itself.
                foreach(GoLink link in port.Links)
                {
                    Document.Remove(link);
                }
            }
            return base.Remove(obj);
        }

        #region IConnectionBlock Members

        /// <summary>
        /// Default to false.
        /// </summary>
        public virtual bool PreferDirectDataAssignment
        {
            get
            {
                return false;
            } 
        }

        /// <summary>
        /// True as soon as one incoming source link is marked as an execution link; false when
        /// there are no source links at all.
        /// </summary>
        public virtual bool WillExecute
        {
            get
            {
                foreach (AutomationLink link in SourceLinks)
                {
                    // if there is at least one execution block, then we will execute.
                    if (link.ExecutionLink)
                        return true;
                }

                return false;
            }
        }

        public virtual bool RequiresExecution
        {
            get
            {
                return ConnectableHost.RequiresExecution;
            }
        }

        /// <summary>
        /// Asks the same question as WillExecute but goes through IncomingLinks, so links that are
        /// not IAutomationLink are skipped.
        /// </summary>
        public virtual bool ExecutionConnected => IncomingLinks.Any(l => l.IsExecutionLink);

        #region IConnectableProvider Members

        public virtual ConnectableHost ConnectableHost
        {
            get
            {
                return mConnectableHost;
            }
        }

        public virtual IConnectableHost Connectable
        {
            get
            {
                return mConnectableHost;
            }
        }

        public virtual ComponentIdentity ConnectableUniqueId
        {
            get
            {
                return mUniqueId;
            }
        }

        /// <summary>
        /// A non-null connectableHost takes priority; otherwise the id stored by Deserialize is
        /// looked up in the index service. Example: after loading XML that holds a
        /// ConnectableUniqueId, Initialize(null, provider, false) fetches the host by that id. If
        /// the index returns nothing, or returns something that is not a ConnectableHost,
        /// CannotResolveComponentIdException is thrown with that id.
        /// </summary>
        public virtual void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            if(serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            mComponentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;

            if(mComponentIndexService == null)
                throw new NullReferenceException("Could not get ComponentIndexService from service provider.");

            // resolve connectableHost.UniqueId
            if(connectableHost == null)
            {
                if(mUniqueId == ComponentIdentity.Empty)
                    throw new NullReferenceException("Connectable and ComponentUniqueId are invalid.");

                // Find connectableHost using componentIndexService.
                mConnectableHost = mComponentIndexService.GetInstance(mUniqueId) as ConnectableHost;
            }
            else
            {
                // A host that is not a ConnectableHost casts to null and fails the check below.
                mConnectableHost = connectableHost as ConnectableHost;
            }

            if(mConnectableHost == null)
                throw new CannotResolveComponentIdException(mUniqueId);

            // The stored id is overwritten with the host's own id, so a passed-in host replaces
            // any id read from XML.
            mUniqueId = mConnectableHost.UniqueId;
        }

        // Called when target connects or reconnects.
        public virtual void Resync()
	    {}

        // Called when target passes OnRemove() and is about to be deleted.  Give connection blocks a change to do any necessary cleanup.
        public virtual void OnRemove()
        { }
        #endregion

        #endregion

        #region IConnectionBlock Members


        public virtual void EnableKeyExceptionHandling()
        { }

        public virtual void StartRenaming()
        {}

        /// <summary>
        /// Gets all GoLinks linked to this node.
        /// </summary>
        public IEnumerable<IAutomationLink> ConnectedLinks => Links.OfType<IAutomationLink>();

        /// <summary>
        /// Gets the incoming IAutomationLinks (excluding the state links).
        /// </summary>
	    public IEnumerable<IAutomationLink> IncomingLinks => SourceLinks.OfType<IAutomationLink>();

        /// <summary>
        /// Gets the outgoing IAutomationLinks (excluding the state links).
        /// </summary>
	    public IEnumerable<IAutomationLink> OutgoingLinks => DestinationLinks.OfType<IAutomationLink>();

        public virtual void SetHighlight(HighlightType highlightType)
        {
        }

        public virtual void Unhighlight()
        {
        }

        /// <summary>
        /// ToList takes a snapshot of the node's child objects before filtering, so the result
        /// holds only the children that are ports.
        /// </summary>
        public IEnumerable<IConnectionPort> GetPorts()
        => this.ToList().OfType<IConnectionPort>();

        #endregion

        #region ICustomSerialization Members

        /// <summary>
        /// Writes four child elements through ConnectionBlock.CreateSimpleElement. Convert.ToInt32
        /// rounds the float position to the nearest integer, with ties going to the even number, so
        /// an X of 10.5 is saved as 10 and an X of 11.5 as 12.
        /// </summary>
        public virtual XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            XmlElement element = document.CreateElement(name);
            element.AppendChild(
                ConnectionBlock.CreateSimpleElement(document, CONNECTABLE_UNIQUE_ID, ConnectableUniqueId)); 
            element.AppendChild(
                ConnectionBlock.CreateSimpleElement(document, PART_ID, this.PartID));
            element.AppendChild(
                ConnectionBlock.CreateSimpleElement(document, LEFT, Convert.ToInt32(base.Position.X)));
            element.AppendChild(
                ConnectionBlock.CreateSimpleElement(document, TOP, Convert.ToInt32(base.Position.Y)));

            return element;
        }
		
		/// <summary>
		/// Every element is optional. A missing CONNECTABLE_UNIQUE_ID or PART_ID leaves the current
		/// value in place, and a missing Left or Top falls back to 0. Only the id is stored here;
		/// the host itself is resolved later by Initialize.
		/// </summary>
		public virtual void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
            XPathNavigator subNav = SerializationHelper.SelectSingleNavigator(navigator, CONNECTABLE_UNIQUE_ID);
            string val;
            if(subNav != null)
            {
                val = SerializationHelper.GetAttributeValue(subNav, "Value", null);
                if (val != null)
                {
                    mUniqueId = new ComponentIdentity(val);
                }
            }

            subNav = SerializationHelper.SelectSingleNavigator(navigator, PART_ID);
            if (subNav != null)
            {
                val = SerializationHelper.GetAttributeValue(subNav, "Value", null);
                if (val != null)
                {
                    PartID = Convert.ToInt32(val);
                }
            }

            int left = 0, top = 0;
            XPathNavigator leftNav = SerializationHelper.SelectSingleNavigator(navigator, LEFT);
            XPathNavigator topNav = SerializationHelper.SelectSingleNavigator(navigator, TOP);

            val = SerializationHelper.GetAttributeValue(leftNav, "Value", null);
            if (val != null)
                left = Convert.ToInt32(val);

            val = SerializationHelper.GetAttributeValue(topNav, "Value", null);
            if (val != null)
                top = Convert.ToInt32(val);

            // Set through base, so Left 120 and Top 40 place the node at (120, 40).
            base.Position = new PointF(left, top);
        }

        #endregion

        #region IComponent Members

        public ISite Site
        {
            get
            {
                return mSite;
            }
            set
            {
                // This is a hack, because something is setting the site to null more than once!
                // Need to know if the undo op is still in progress so we're not undoing a removal!
                if (mSite != null && value == null && UndoMonitor.UndoInProgress(mSite))
                {
                    // Forcibly remove us, which triggers the site to null out.
                    mSite = null;
                    // mSite is cleared before Document.Remove, so a further null assignment made
                    // during removal takes the plain branch below instead of removing the node
                    // again.
                    Document.Remove(this);
                }
                else
                {
                    mSite = value;
                }
            }
        }

        #endregion

        #region IObjectPosition Members

        /// <summary>
        /// These explicit IObjectPosition members forward straight to the GoObject geometry
        /// properties of the base class.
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
