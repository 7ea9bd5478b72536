/*
 * Hosts a variable list of body fittings that the user extends with a plus button drawn under the
 * block, and keeps them in step with a FlexFittingHost that owns the underlying fittings.
 * Initialize binds the block to its host. When the host names fittings after their inputs,
 * Initialize also subscribes to the connection service, so connecting or disconnecting a data
 * input relabels that fitting; OnRemove undoes the subscription. Adding goes through the host and
 * then rewires label edit events, while removing forwards the underlying fittings to the host.
 * Every fitting refresh and every link deserialization reruns the input naming.
 */
using System;
using System.Drawing;
using System.Linq;
using Northwoods.Go;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class FlexFittingBlock : CustomConnectionBlock, IFlexFittingBlock, IObjectPosition
    {
        /// <summary>
        /// Kept outside the normal fitting layout: Layout adds it beneath the body when expanded
        /// and removes it when collapsed.
        /// </summary>
        ImageButton mAddButton;
        FlexFittingHost mFlexFittingHost;
        /// <summary>
        /// Only set when the host names fittings for inputs and stays null otherwise, which is why
        /// OnRemove checks it before unsubscribing.
        /// </summary>
        IConnectionService mConnectionService;

        public FlexFittingBlock()
        {
            Bitmap normalImage = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.PlusUp.ico") as Bitmap;
            Bitmap activeImage = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.PlusDown.ico") as Bitmap;
            mAddButton = new ImageButton(normalImage, activeImage);
            mAddButton.Tooltip = "Add parameter";
            mAddButton.Action += mAddButton_Action;
        }

        #region Overrides

        public override Color HeaderColor
        {
            get { return mAutomationThemeService.MethodHeaderColor; }
        }

        #endregion

        #region IFlexFittingBlock Members

        /// <summary>
        /// Asks the host to create the fitting, reattaches value-changed handlers so the new
        /// editable label is covered, and returns the last body fitting as the new one.
        /// </summary>
        public IFittingBlock AddNewFitting()
        {
            mFlexFittingHost.AddFitting();
            SetValueChangedEvent();

            return BodyFittings.Cast<FittingBlock>().Last();
        }

        #endregion


        private void mAddButton_Action(object sender, GoInputEventArgs e)
        {
            AddNewFitting();
        }

        /// <summary>
        /// Clears the text of a data input fitting on this block when its link goes away. Events
        /// for other hosts, output ports and execution ports are ignored, matching the filters in
        /// OnPortConnected.
        /// </summary>
        void mConnectionService_PortDisconnected(object sender, PortDisconnectionEventArgs e)
        {
            if (e.Port.ConnectableHost != ConnectableHost)
                return;

            if (!e.Port.InputPort)
                return;

            if (e.Port.PortStyle != ConnectionPortStyle.Data)
                return;

            FittingBlock fittingBlockForPort = GetOwningFittingBlock(e.Port);
            if (fittingBlockForPort == null)
                return;

            fittingBlockForPort.Text = "";
            Layout();
        }

        void mConnectionService_PortConnected(object sender, PortConnectionEventArgs e)
        {
            if (e.Port.ConnectableHost != ConnectableHost)
                return;

            OnPortConnected(e.Port, e.OtherPort, e.Link);
        }

        /// <summary>
        /// Labels each body fitting that has at least one incoming link with that first link's
        /// source as InstanceName.MemberName; for example, a link from host Timer1, member Elapsed
        /// gives Timer1.Elapsed. Fittings with no links keep their current text, and nothing
        /// happens unless the host enables input naming.
        /// </summary>
        private void UpdateFittingNames()
        {
            if (mFlexFittingHost.NameFittingsForInputs == false)
                return;

            foreach (FittingBlock fitting in BodyFittings)
            {
                if (fitting.InPort.LinksCount == 0)
                    continue;

                foreach (AutomationLink inLink in fitting.ConcreteInPort.Links)
                {
                    fitting.Text = inLink.SourcePort.ConnectableHost.InstanceName + "." + inLink.SourcePort.MemberInfo.Name;
                    break;
                }
            }

            Layout();
        }

        /// <summary>
        /// Subscribes the shared handler to the label of every editable body fitting; non-editable
        /// fittings are skipped.
        /// </summary>
        protected virtual void SetValueChangedEvent()
        {
            foreach (FittingBlock fb in BodyFittings)
            {
                if (!(fb is EditableFittingBlock))
                    continue;

                EditableFittingBlock efb = (EditableFittingBlock) fb;
                EditableLabel propertyLabel = efb.GetText();

                propertyLabel.ValueChanged += new EventHandler(mEditLabel_ValueChanged);
            }
        }

        /// <summary>
        /// Finds the first editable fitting whose label has the same PropertyName as the sender and
        /// resets it to its revealed text. It returns early whenever IsValidValueChange is true,
        /// which is the base behaviour, so the reset only runs in subclasses whose override returns
        /// false.
        /// </summary>
        private void mEditLabel_ValueChanged(object sender, EventArgs e)
        {
            if (IsValidValueChange(sender))
                return;

            string txtPropName = ((EditableLabel) sender).PropertyName;

            foreach (FittingBlock fb in BodyFittings)
            {
                if (!(fb is EditableFittingBlock))
                    continue;

                EditableFittingBlock efb = (EditableFittingBlock) fb;
                EditableLabel propertyLabel = efb.GetText();

                if (txtPropName.Equals(propertyLabel.PropertyName))
                {
                    efb.ResetEditLabel(propertyLabel.RevealedText);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the source member of a new data link into the target input fitting's text and
        /// relays out, since the new text can change the block size. Only data input ports owned by
        /// a body fitting are handled.
        /// </summary>
        protected virtual void OnPortConnected(ConnectionPort port, ConnectionPort otherPort, AutomationLink link)
        {
            if (!port.InputPort)
                return;

            if (port.PortStyle != ConnectionPortStyle.Data)
                return;

            FittingBlock fittingBlockForPort = GetOwningFittingBlock(port);
            if (fittingBlockForPort == null)
                return;

            fittingBlockForPort.Text = otherPort.ConnectableHost.InstanceName + "." + otherPort.MemberInfo.Name;
            Layout();
        }

        /// <summary>
        /// Runs the base removal first, then maps each removed fitting block to its underlying
        /// fitting so the host drops the same items from its own list.
        /// </summary>
        protected override void OnRemovingFittings(FittingsRemoveEventArgs e)
        {
            base.OnRemovingFittings(e);

            BaseFitting[] fittings = new BaseFitting[e.FittingBlocks.Length];
            int count = 0;
            foreach (FittingBlock fitting in e.FittingBlocks)
            {
                fittings[count] = fitting.Fitting;
                count++;
            }

            mFlexFittingHost.RemoveFittings(fittings);
        }

        /// <summary>
        /// Reapplies the link-derived names after the base rebuild, so rebuilt fittings show their
        /// input sources again.
        /// </summary>
        protected override void UpdateFittings()
        {
            base.UpdateFittings();

            UpdateFittingNames();
        }

        protected virtual bool IsValidValueChange(object sender)
        {
            return true;
        }

        /// <summary>
        /// Colors each body fitting by its first port: execution ports get the general background,
        /// and anything else, including a fitting with no port, gets the property body color.
        /// </summary>
        public override void UpdateStyle()
        {
            base.UpdateStyle();

            foreach (FittingBlock fitting in BodyFittings)
            {
                ConnectionPort port = fitting.Ports.FirstOrDefault() as ConnectionPort;

                if (port?.PortStyle == ConnectionPortStyle.Execution)
                {
                    fitting.BackColor = mAutomationThemeService.GeneralBackgroundColor;
                }
                else
                {
                    fitting.BackColor = mAutomationThemeService.PropertyBodyColor;
                }
            }
        }

        public override void OnRemove()
        {
            if (mConnectionService != null)
            {
                mConnectionService.PortConnected -= mConnectionService_PortConnected;
                mConnectionService.PortDisconnected -= mConnectionService_PortDisconnected;
            }

            base.OnRemove();
        }

        /// <summary>
        /// The design component label is removed before base initialization. On first creation the
        /// host is assigned here, and in every case it must be a FlexFittingHost or an
        /// InvalidCastException is thrown. The connection service is required only when input
        /// naming is on, and a missing service then throws.
        /// </summary>
        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            Remove(this.DesignCompLabel);

            base.Initialize(connectableHost, serviceProvider, initialCreate);

            if (initialCreate)
            {
                ConnectableHost = (ConnectableHost) connectableHost;
            }

            mFlexFittingHost = ConnectableHost as FlexFittingHost;
            if (mFlexFittingHost == null)
            {
                throw new InvalidCastException("ConnectableHost must be of type FlexFittingHost");
            }

            SetValueChangedEvent();

            if (mFlexFittingHost.NameFittingsForInputs)
            {
                mConnectionService = serviceProvider.GetService(typeof(IConnectionService)) as IConnectionService;
                if (mConnectionService == null)
                    throw new ServiceNotAvailableException(typeof(IConnectionService));

                mConnectionService.PortConnected += mConnectionService_PortConnected;
                mConnectionService.PortDisconnected += mConnectionService_PortDisconnected;
            }

            Layout();
        }

        /// <summary>
        /// When expanded, centers the add button horizontally and places it flush under the
        /// laid-out body, then grows mRect so its bottom sits the theme's vertical padding below
        /// the button. Collapsed blocks drop the button before the base layout.
        /// </summary>
        public override void Layout()
        {
            if (Collapsed)
            {
                Remove(mAddButton);
                base.Layout();
                return;
            }

            base.Layout();

            Add(mAddButton);
            mAddButton.Center = mRect.Center;
            mAddButton.Top = mRect.Bottom;
            mRect.Height = mAddButton.Bottom + mAutomationThemeService.ParamAddButtonVerticalPadding - mRect.Top;
        }

        #region Serialization

        /// <summary>
        /// Link-derived names can only be computed once the links exist, so naming runs after
        /// deserialization restores them.
        /// </summary>
        public override void OnLinksDeserialized()
        {
            UpdateFittingNames();
        }

        #endregion

        #region IObjectPosition Members

        /// <summary>
        /// The IObjectPosition members forward directly to the block's own bounds properties.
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
