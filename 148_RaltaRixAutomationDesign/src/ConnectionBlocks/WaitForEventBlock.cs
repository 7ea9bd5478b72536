/*
 * A connection block that waits on an event. Its first header fitting shows the host's display
 * name, and execution continues from the header fitting labeled "Fired". That title is refreshed
 * from the host on layout, instance replacement, reset and rename. While a shadow replaces the
 * instance, the title becomes the shadowed instance's site name plus the member name.
 * SetFittingsDefaultValue matches a name against the header fittings, and the context menu can
 * hand the block to EventBlock.ToggleEventBlock.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Northwoods.Go;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class WaitForEventBlock: ConnectionBlock,IWaitForEventBlock
    {
        #region Constructor
        public WaitForEventBlock()
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Single throws unless exactly one header fitting is labeled "Fired", and the cast throws
        /// if any header fitting is not a FittingBlock.
        /// </summary>
        public override IConnectionPort DefaultExecutionOutPort
        {
            // Set to fired execution port.
            get { return this.HeaderFittings.Cast<FittingBlock>().Single(f => f.Text == "Fired").OutPort; }
        }

        /// <summary>
        /// Sets a fitting value based on name. 
        /// </summary>
        /// <param name="name">Either the display name, value name, or member name that the fitting manages.</param>
        /// <param name="value">The fitting's value</param>
        public override void SetFittingsDefaultValue(string name, object value)
        {
            // Only editable fittings with an input member are tried, in header order. All three
            // keys (member name, alias, label) are tested on one fitting before moving to the
            // next, so an earlier fitting's label match wins over a later fitting's member name.
            foreach (var fitting in this.HeaderFittings.OfType<EditableFittingBlock>())
            {
                if (fitting.EditableFitting?.InMember == null)
                    continue;

                //Do it by member name
                if (fitting.EditableFitting.InMember.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // Each match sets the default value, resets the edit label to the fitting's
                    // ActualText, and returns at once.
                    fitting.SetDefaultValue(value);
                    fitting.ResetEditLabel(fitting.ActualText);
                    return;
                }

                //Check to see if it's a custom adapter.
                var mutableMember = fitting.EditableFitting.InMember as IMutableMember;
                // The alias is checked only for mutable members; for example, a member "Timeout"
                // with the alias "Wait" matches either name, ignoring case.
                if (mutableMember != null && mutableMember.AliasName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    fitting.SetDefaultValue(value);
                    fitting.ResetEditLabel(fitting.ActualText);
                    return;
                }

                // The label text is compared last, ignoring case; if nothing matches anywhere,
                // every fitting is left unchanged.
                if (fitting.ActualText.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    fitting.SetDefaultValue(value);
                    fitting.ResetEditLabel(fitting.ActualText);
                    return;
                }
            }
        }
        public override void Layout()
        {
            // The title row is refreshed before the base layout runs, and it is skipped when there
            // are no header fittings.
            if (this.HeaderFittings.Count > 0)
            {
                var fitting = (FittingBlock)this.HeaderFittings[0];
                fitting.Text = this.ConnectableHost.DisplayName;
            }
            base.Layout();
        }

        public override GoContextMenuStrip GetMenu(AutomationDesignerControl view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            // The base menu is extended, or a new menu is created when the base returns null.
            GoContextMenuStrip menu = base.GetMenu(view) ?? new GoContextMenuStrip(view);

            // When the view does not allow resizing objects, no extra item is offered.
            if (!view.CanResizeObjects())
                return menu;

            // The item is offered only when the host has a base instance.
            if (RaltaRix.Automation.ConnectableHost.GetBaseInstance(this.ConnectableHost, null) != null)
            {
                var item = new ToolStripMenuItem("Do not wait for this event");
                item.Click += DoNotWaitForEvent_Click;

                menu.Add(item);
            }

            return menu;
        }

        /// <summary>
        /// When the instance on the connectable host has been replaced this method is called.
        /// </summary>
        protected override void OnInstanceReplaced()
        {
            // This handler and ResetState index HeaderFittings directly and require a first
            // fitting of type FittingBlock; an empty list throws.
            var waitForEventFitting = this.HeaderFittings[0] as FittingBlock;
            waitForEventFitting.Text = this.ConnectableHost.DisplayName;
            Layout();
            base.OnInstanceReplaced();
        }

        /// <summary>
        /// We need to know when we are transitioning with a shadow.
        /// </summary>
        protected override void OnShadowReplacing()
        {
            // The label shows the host's instance name during the shadow transition.
            mLabel.SetText(this.ConnectableHost.InstanceName, false);

            var componentIndex = this.ConnectableHost.Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;

            // The index service is required, and without it the method throws
            // ServiceNotAvailableException before the base handler runs.
            if(componentIndex == null)
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));

            var shadowedInstance = componentIndex.GetInstance(ShadowedInstanceId);

            // If the shadowed instance is found, the title becomes the site name plus the member
            // name, for example "timer1.Elapsed"; otherwise it keeps its previous text.
            if(shadowedInstance != null)
            {
                var waitForEventFitting = this.HeaderFittings[0] as FittingBlock;
                waitForEventFitting.Text = shadowedInstance.Site.Name + "." + this.ConnectableHost.MemberInfo.Name;
            }

            base.OnShadowReplacing();
        }

        /// <summary>
        /// When reseting the connectable host, we need to synchronize the headers and spans.
        /// </summary>
        protected override void ResetState()
        {
            var waitForEventFitting = this.HeaderFittings[0] as FittingBlock;
            waitForEventFitting.Text = this.ConnectableHost.DisplayName;
            base.ResetState();
        }
        #endregion

        #region Context menu events

        private void DoNotWaitForEvent_Click(object sender, EventArgs e)
        {
            EventBlock.ToggleEventBlock(this);
        }

        private void designerShell_ComponentRename(object sender, ComponentRenameEventArgs e)
        {
            if (e.Component != this.ConnectableHost.GetInstance(null))
                return;

            var waitForEventFitting = this.HeaderFittings[0] as FittingBlock;
            waitForEventFitting.Text = this.ConnectableHost.DisplayName;
            Layout();
        }
        #endregion

        #region IWaitForEventBlock

        /// <summary>
        /// The explicit IObjectPosition members forward to the block's base position and size.
        /// </summary>
        float IObjectPosition.Left
        {
            get { return base.Left; }
            set { base.Left = value; }
        }

        float IObjectPosition.Top
        {
            get { return base.Top; }
            set { base.Top = value; }
        }

        float IObjectPosition.Right
        {
            get { return base.Right; }
            set { base.Right = value; }
        }

        float IObjectPosition.Bottom
        {
            get { return base.Bottom; }
            set { base.Bottom = value; }
        }

        float IObjectPosition.Width
        {
            get { return base.Width; }
            set { base.Width = value; }
        }

        float IObjectPosition.Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }
        #endregion

        
    }
}
