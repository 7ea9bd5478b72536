/*
 * Block for a jump that shows its target label's name and can navigate to it. The first
 * GetBestWidth call moves the header execution fitting's input port onto the block itself and
 * discards that fitting. As a result, mPort and mExecutionFittingBlock are only set after it runs,
 * and Layout depends on them. The block listens to component changes to keep its display name,
 * sensitivity and type editors in step with the label host. Its context menu offers debugging,
 * navigation, usage search and removal of data links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Northwoods.Go;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class JumpBlock : MethodBlock
    {
        #region members

        /// <summary>
        /// Execution input port lifted from the header fitting; GetPort returns it for DoWork
        /// requests.
        /// </summary>
        private ConnectionPort mPort;
        private FittingBlock mExecutionFittingBlock;
        /// <summary>
        /// Label name last copied into DisplayName, used to detect a rename that needs relayout.
        /// </summary>
        private string mLastName;
        private IComponentChangeService mCompChangeService;
        private IAutomationDesigner mAutomationDesigner;
        #endregion

        #region properties
        /// <summary>
        /// Reads through mExecutionFittingBlock, so it is usable only after GetBestWidth has
        /// captured that fitting.
        /// </summary>
        public override IConnectionPort DefaultExecutionInPort
        {
            get
            {
                return mExecutionFittingBlock.InPort;
            }
        }

        protected override bool ShowDesignCompName
        {
            get { return false; }
        }

        public JumpHost JumpHost
        {
            get
            {
                return(JumpHost)ConnectableHost;
            }
        }

        protected int Spacing
        {
            get { return mAutomationThemeService.PortSpacing; }
        }

        /// <summary>
        /// Blocks of the linked label host, or an empty sequence when the jump has no label host.
        /// </summary>
        protected override IEnumerable<IConnectionBlock> RelatedParentBlocks
        {
            get
            {
                if (this.JumpHost?.LabelHost == null)
                {
                    return Array.Empty<IConnectionBlock>();
                }

                return this.AutomationDocument.GetBlocksForConnectableHostId(this.JumpHost.LabelHost.UniqueId);
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Collapsing is disabled, which matches GetBestWidth removing the collapse handle.
        /// </summary>
        public JumpBlock()
        {
            mCollapsable = false;
        }
        #endregion
        
        #region methods

        /// <summary>
        /// Reacts only to changes of the linked label host. A relayout is needed when the label
        /// name differs from the last one seen or when any fitting reports a sensitivity change;
        /// editable fittings whose type differs from their editor's type get a refreshed editor.
        /// DisplayName is then set to the label name between OnComponentChanging and
        /// OnComponentChanged, so change service listeners see the update with its old and new
        /// values.
        /// </summary>
        private void mCompChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Component != JumpHost.LabelHost)
                return;

            bool changedLayout = JumpHost.LabelHost.LabelName != mLastName;


            foreach (FittingBlock fittingBlock in BodyFittings)
            {
                changedLayout |= fittingBlock.UpdateSensitivity();

                if (fittingBlock is EditableFittingBlock efb && efb.TypeToEdit != efb.EditLabel.TypeToEdit)
                {
                    efb.RefreshTypeEditor();
                }
            }

            PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(JumpHost)["DisplayName"];

            mCompChangeService.OnComponentChanging(JumpHost, propertyDescriptor);

            string oldValue = JumpHost.DisplayName;
            JumpHost.DisplayName = JumpHost.LabelHost.LabelName;
            mLastName = JumpHost.DisplayName;

            mCompChangeService.OnComponentChanged(JumpHost, propertyDescriptor, oldValue, mLastName);

            if (changedLayout)
            {
                Layout();
            }
        }

        /// <summary>
        /// Passes the automator's ID and this block's ID, as strings, to the debugger service.
        /// </summary>
        private void RunToHere_Click(object sender, EventArgs e)
        {
            IAutomationDebuggerService debugger = ServiceProvider.GetService<IAutomationDebuggerService>();
            debugger.RunToBlock(AutomationDocument.Automator.UniqueId.ToString(), ConnectableUniqueId.ToString());
        }

        /// <summary>
        /// Does nothing when the automator is not sited; otherwise scrolls its view to the label
        /// host.
        /// </summary>
        private void GoToLabel(object sender, EventArgs e)
        {
            Automator automator = (Automator)HierarchyHelper.GetDesignComponentForInstance(JumpHost);
            if (automator.Site == null)
                return;

            IAutomationView designerHost = automator.Site.GetService<IAutomationView>();
            designerHost.ScrollToVisible(JumpHost.LabelHost.UniqueId, true);
        }

        private void FindUsages(object sender, EventArgs e)
        {
            if(!(ServiceProvider.GetService(typeof (IAutomationUIBridge)) is IAutomationUIBridge automationUIBridge))
                return;

            automationUIBridge.FindUsages(InstanceUniqueId, false);
        }

        /// <summary>
        /// The component change service is required, and its absence throws; the handler attached
        /// here is detached in Dispose.
        /// </summary>
        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);

            mCompChangeService = serviceProvider.GetService(typeof (IComponentChangeService)) as IComponentChangeService;
            if (mCompChangeService == null)
                throw new ServiceNotAvailableException(typeof (IComponentChangeService));

            mCompChangeService.ComponentChanged += mCompChangeService_ComponentChanged;

            mAutomationDesigner = serviceProvider.GetService<IAutomationDesigner>();
            this.Label.Editable = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            mCompChangeService.ComponentChanged -= mCompChangeService_ComponentChanged;
            mAutomationDesigner = null;
        }

        /// <summary>
        /// Lays out the header row from left to right: the port after the border, padding and left
        /// port margin, the image two spacings further, and the label after the image plus padding.
        /// The port is first centered on the image to set its vertical position, then only its Left
        /// is overridden. The label is also vertically centered on the image.
        /// </summary>
        public override void Layout(float width)
        {
            base.Layout(width);

            mPort.Top = mRect.Top + mAutomationThemeService.GeneralHeaderVerticalPadding;
            this.Image.Top = mRect.Top + mAutomationThemeService.GeneralHeaderVerticalPadding;

            mPort.Center = this.Image.Center;
            this.Label.Top = this.Image.Center.Y - (this.Label.Height / 2);
            mPort.Left = mRect.Left + BorderWidth + mAutomationThemeService.GeneralPadding + mAutomationThemeService.LeftPortMargin;
            this.Image.Left = mPort.Right + Spacing*2;
            this.Label.Left = this.Image.Right + Spacing + mAutomationThemeService.GeneralPadding;
        }

        protected override Image InitInstanceImage()
        {
            return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.ConnectionBlocks.End.ico") as Bitmap;
        }

        /// <summary>
        /// Run to here appears only while debugging and only when the block has links. The
        /// Disconnect submenu appears only outside debugging in an editable view, and only if a
        /// non-execution link exists in at least one direction. Each of its items is enabled by its
        /// own direction.
        /// </summary>
        public override GoContextMenuStrip GetMenu(AutomationDesignerControl view)
        {
            GoContextMenuStrip mMenu = new GoContextMenuStrip(view);
            if (view.IsDebuggerActive())
            {
                if (Links.Count > 0)
                {
                    mMenu.Add(new ToolStripMenuItem("Run to here", null, RunToHere_Click) { Enabled = true });
                    mMenu.Add(new GoToolStripSeparator());
                }
            }

            mMenu.Add("&Find usages", FindUsages);
            mMenu.Add("&Go To Label: " + JumpHost.LabelHost.LabelName, GoToLabel);

            if (!view.IsDebuggerActive() && !view.IsReadOnly)
            {
                GoToolStripMenuItem inputLinksToolStripMenuItem = new GoToolStripMenuItem("Input Data Links", OnDisconnect_InputDataLinks_Click);
                GoToolStripMenuItem outputLinksToolStripMenuItem = new GoToolStripMenuItem("Output Data Links", OnDisconnect_OutputDataLinks_Click);

                inputLinksToolStripMenuItem.Enabled = SourceLinks.OfType<AutomationLink>().Any(i => !i.ExecutionLink);
                outputLinksToolStripMenuItem.Enabled = DestinationLinks.OfType<AutomationLink>().Any(i => !i.ExecutionLink);

                if (!inputLinksToolStripMenuItem.Enabled && !outputLinksToolStripMenuItem.Enabled)
                    return mMenu;

                ToolStripDropDownMenu dropDownMenu = inputLinksToolStripMenuItem.DropDown as ToolStripDropDownMenu;
                if (dropDownMenu != null)
                    dropDownMenu.ShowImageMargin = false;

                ToolStripMenuItem disconnectMenuItem = new ToolStripMenuItem("&Disconnect");               
                mMenu.AddSeparator();
                mMenu.AddGroupItem(disconnectMenuItem);
                disconnectMenuItem.DropDownItems.Add(inputLinksToolStripMenuItem);
                disconnectMenuItem.DropDownItems.Add(outputLinksToolStripMenuItem);
            }
            return mMenu;
        }

        /// <summary>
        /// While header fittings exist, the first one is taken as the execution fitting: its port
        /// is detached and added straight to the block, the fitting and the collapse handle are
        /// removed, and the fitting leaves HeaderFittings. The result is the larger of the base
        /// width and the header row width, which sums the border, padding, port margin, port,
        /// spacing, image, spacing, padding, label, padding and border.
        /// </summary>
        public override float GetBestWidth()
        {
            if (HeaderFittings.Count > 0)
            {
                mExecutionFittingBlock = HeaderFittings[0] as FittingBlock;
                mPort = DefaultExecutionInPort as ConnectionPort;
                mExecutionFittingBlock.Remove(mPort);
                this.Remove(mExecutionFittingBlock);
                this.Add(mPort);
                this.Remove(mCollapseHandle);
                HeaderFittings.RemoveAt(0);
            }

            mExecutionFittingBlock.Text = JumpHost.LabelHost.LabelName;

            float width = base.GetBestWidth();

            float anotherWidth = BorderWidth + mAutomationThemeService.GeneralPadding + mAutomationThemeService.LeftPortMargin +
                                 mPort.Width + Spacing + this.Image.Width + Spacing + mAutomationThemeService.GeneralPadding + this.Label.Width +
                                 mAutomationThemeService.GeneralPadding + BorderWidth;

            if (anotherWidth > width)
                width = anotherWidth;

            return width;
        }

        /// <summary>
        /// Lookups for the DoWork method resolve to the port moved onto the block; all other
        /// lookups go to the base.
        /// </summary>
        public override IConnectionPort GetPort(string memberName, System.Reflection.MemberTypes memberType, bool inPort, ComponentIdentity memberComponentId)
        {
            if (memberName == "DoWork" && memberType == System.Reflection.MemberTypes.Method)
            {
                return mPort;
            }

            return base.GetPort(memberName, memberType, inPort, memberComponentId);
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Hands every outgoing AutomationLink to the designer together with a description of the
        /// operation.
        /// </summary>
        private void OnDisconnect_OutputDataLinks_Click(object sender, EventArgs e)
        {
            mAutomationDesigner.RemoveDataLinks(DestinationLinks.OfType<AutomationLink>(), "remove output data links");
        }

        /// <summary>
        /// Hands every incoming AutomationLink to the designer together with a description of the
        /// operation.
        /// </summary>
        private void OnDisconnect_InputDataLinks_Click(object sender, EventArgs e)
        {
            mAutomationDesigner.RemoveDataLinks(SourceLinks.OfType<AutomationLink>(), "remove input data links");
        }

        #endregion
    }
}
