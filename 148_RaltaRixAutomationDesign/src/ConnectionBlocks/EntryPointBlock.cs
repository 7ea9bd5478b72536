/*
 * Draws and edits an entry point on the automation design surface: its title is the method name,
 * its parameters are the entry point's input parameters, and its Complete event drives execution.
 * A title edit goes through OnTitleTextChanging, which checks the name, then through
 * OnTitleTextChanged, which wraps the MethodName setter in component change notifications so the
 * designer records the rename. Removal works in two steps: CanRemove asks the index service which
 * automations use the method and lets the user cancel; OnRemove then flags the entry point as
 * removing and destroys every ExitPoint in the container, except during an undo. The
 * IObjectPosition members pass straight through to the base geometry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using Torrovio.RaltaRix.Services;
using RaltaRix.Automation.Policy;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Serialization;


namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// Define an automation context block.
    /// </summary>
    public class EntryPointBlock : BaseEntryPointBlock, IQueryBlockRemove, IObjectPosition, IEntryPointBlock
    {
        /// <summary>
        /// Gets or sets the method name.
        /// </summary>
        /// <value>The method name.</value>
        [Browsable(false)]
        public string MethodName
        {
            // The title and this property both show the alias name, which need not equal
            // EntryPoint.MethodName.
            get { return EntryPoint.AliasName; }
            set
            {
                // The entry point is renamed first, then the title text is set and the block is
                // laid out again for the new text.
                EntryPoint.RenameMethod(value);
                IDesignerHost host = ServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host == null)
                    throw new ServiceNotAvailableException(typeof(IDesignerHost));

                Title.SetText(value, false);
                Layout();
            }
        }

        protected override IEnumerable<IConnectionBlock> RelatedChildBlocks
        {
            get
            {
                // With no entry point attached there is nothing to relate, so an empty sequence is
                // returned instead of null.
                if (EntryPoint == null)
                {
                    return Enumerable.Empty<IConnectionBlock>();
                }

                // When the entry point has no controls, every exit point block in the document
                // counts as related.
                if (EntryPoint.Controls.Count == 0)
                {
                    return AutomationDocument.GetBlocks().OfType<ExitPointBlock>();
                }

                // Otherwise related blocks are all exit point blocks, plus blocks hosted by
                // ConnectableProperties whose InstanceUniqueId matches this entry point's
                // UniqueId.
                return AutomationDocument.GetBlocks().Where(block => block is ExitPointBlock || (block.ConnectableHost is ConnectableProperties && block.ConnectableHost.InstanceUniqueId == EntryPoint.UniqueId));
            }
        }

        public int PartId
        {
            // Exposes the base PartID under the interface's name.
            get { return PartID; }
        }

        #region IConnectionBlock Members

        /// <summary>
        /// Gets a value indicating whether this instance is execution connected.
        /// </summary>
        /// <value><c>true</c> if this instance is execution connected; otherwise, <c>false</c>.</value>
        public override bool ExecutionConnected
        {
            // Always true: an entry point is where execution starts, so it never waits for an
            // incoming execution link.
            get { return true; }
        }

        #endregion


        #region BaseParamBlock Overrides

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns></returns>
        protected override DynamicParameterInfo[] GetParameters()
        {
            // Callers always get an array; it is empty when no entry point is attached.
            if (EntryPoint != null)
                return EntryPoint.GetInputParameters();
            else
                return new DynamicParameterInfo[0];
        }

        #endregion

        #region BaseMethodBlock Overrides

        protected override string GetImageLocation()
        {
            return "RaltaRix.Automation.Design.ConnectionBlocks.Run.ico";
        }

        protected override MemberInfo GetExecutionMember()
        {
            // Outgoing execution for this block is bound to the Complete event declared on
            // EntryPoint.
            return typeof(EntryPoint).GetEvent("Complete");
        }

        protected override void OnParamTypeChanging(ParamFitting fitting, Type newType, out bool cancel)
        {
            base.OnParamTypeChanging(fitting, newType, out cancel);
            // Only a type change the base accepted is reported to the change service.
            if (cancel)
                return;

            //Notify of component change so that dynamic expression pickers work! :)
            IComponentChangeService ccs = Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (ccs != null)
            {
                PropertyDescriptor prop = EntryPoint.GetControlListProp();
                // Reports a change to the entry point's control list property, with null old and
                // new values, so listeners refresh.
                ccs.OnComponentChanged(EntryPoint, prop, null, null);
            }
        }

        //Need to rename method
        protected override void OnTitleTextChanging(string newText, string oldText, out bool cancel)
        {
            // Blank or whitespace-only names are rejected with an error dialog before any other
            // check runs.
            if (string.IsNullOrWhiteSpace(newText))
            {
                MessageBox.Show("Name of Entry Point cannot be empty."
                , "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);

                cancel = true;
                return;
            }

            // ValidateMethodName shows its own error dialog, so this branch only cancels.
            if (!this.ValidateMethodName(newText))
            {
                cancel = true;
                return;
            }

            // The edit goes ahead only when both checks passed.
            cancel = false;
        }

        protected override void OnTitleTextChanged()
        {
            //
            // Because we are not opening an IComponentChangeService change block
            // in the MethodName property setter, it is up to us to call the
            // change service from our own code.
            //

            if (false == this.ValidateMethodName( Title.Text)) return;
        
            // Unlike the naming service in ValidateMethodName, the change service is required
            // here; without it an exception is thrown.
            IComponentChangeService cs = Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (cs == null)
                throw new ServiceNotAvailableException(typeof(IComponentChangeService));
            else
            {
                // The descriptor is looked up by the string "MethodName", so renaming that
                // property would make this lookup fail.
                PropertyDescriptor descr = TypeDescriptor.GetProperties(this)["MethodName"];
                // Changing is raised before the setter and Changed after it, so the rename counts
                // as one recorded component change.
                cs.OnComponentChanging(this, descr);
                this.MethodName = Title.Text;
                cs.OnComponentChanged(this, descr, null, null);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the name of the method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <returns></returns>
        protected bool ValidateMethodName(string methodName)
        {
            // check to see if the method name is the same as the current method
            if (methodName == EntryPoint.MethodName)
            {
                // A name equal to the entry point's current MethodName is rejected as a duplicate.
                MessageBox.Show(string.Format("Cannot rename.  A method named '{0}' already exists.", Title.Text), "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // check to see if the method name already exists
            MethodInfo method = Reflector.GetMethod(methodName, EntryPoint.Automator);
            // Any method already found under this name on the automator also makes the name
            // invalid.
            if (method != null)
            {
                MessageBox.Show(string.Format("A method named '{0}' already exists.", methodName), "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            //check if the method name is valid
            bool nameValid = true;
            // If no naming service is available the name counts as valid, and only the character
            // scan below can reject it.
            INamingService nameService = ConnectableHost.Site.GetService(typeof(INamingService)) as INamingService;
            if (nameService != null)
                nameValid = nameService.IsValidName(methodName);
            if (nameValid)
            {
                // The name fails as soon as it contains any character from the shared invalid
                // parameter character list.
                foreach (char ch in BaseParamBlock.mInvalidParamChars)
                {
                    if (methodName.IndexOf(ch) != -1)
                    {
                        nameValid = false;
                        break;
                    }
                }
            }
            if (!nameValid)
            {
                MessageBox.Show(string.Format("'{0}' is not a valid name.", methodName), "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // True is returned only when no check failed; every failing path shows a dialog first.
            return true;
        }

        #endregion


        #region BaseBlock Overrides

        public override void InitializeBlock(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            // Base initialization runs first; the host is then cast to EntryPoint, so any other
            // non-null host type throws an invalid cast.
            base.InitializeBlock(connectableHost, serviceProvider, initialCreate);
            if (connectableHost != null)
                mEntryPoint = (EntryPoint)connectableHost;

            // With a null host, this line relies on an entry point attached earlier.
            Title.SetText(EntryPoint.AliasName, false);

        }

        public override void UpdateStyle()
        {
            base.UpdateStyle();


            // Set after base.UpdateStyle so the entry point header and title colors replace the
            // base colors.
            mBackColor = mAutomationThemeService.EntryPointHeaderColor;
            Title.TextColor = mAutomationThemeService.EntryPointTitleTextColor;
        }

        #endregion

        #region IQueryBlockRemove Members


        public override void OnRemove()
        {
            // Base removal always runs; the cleanup below needs the block, the entry point and the
            // entry point's site all present.
            base.OnRemove();

            if (Site == null)
                return;

            if (this.EntryPoint == null)
                return;

            if (this.EntryPoint.Site == null)
                return;

            //Tag that we are removing so the Entry Point doesnt prompt.
            this.EntryPoint.Removing = true;

            IUndoEngineService undoEngine = this.EntryPoint.Site.GetService<IUndoEngineService>(true);

            //We can't remove exit points during an undo
            if (undoEngine.UndoInProgress)
                return;

            IDesignerHost host = this.EntryPoint.Site.GetService<IDesignerHost>(true);

            // Every ExitPoint in the whole container is destroyed, not only those shown in
            // RelatedChildBlocks.
            foreach (IComponent comp in this.EntryPoint.Site.Container.Components)
            {
                ExitPoint exitPoint = comp as ExitPoint;
                if (exitPoint != null)
                    DesignerHostHelper.DestroyComponent(host, exitPoint);
            }
        }

        /// <summary>
        /// Returning false vetoes the removal; true lets it go ahead.
        /// </summary>
        public bool CanRemove()
        {
            //Ask the index service if we are USED! :)
            IConnectableIndexService indexService = ServiceProvider.GetService(typeof(IConnectableIndexService)) as IConnectableIndexService;
            if (indexService == null)
                throw new ServiceNotAvailableException(typeof(IConnectableIndexService));

            MethodInfo mi = this.EntryPoint.GetMethodInfo();
            // Collects ids of components connected to this entry point's method within its
            // automator.
            ComponentIdentityCollection usedControlIDs = indexService.GetComponentConnectableIds(this.EntryPoint.Automator.UniqueId, new MemberInfo[] { mi });

            if (usedControlIDs.Count > 0)
            {
                IUIService uiService = ServiceProvider.GetService(typeof(System.Windows.Forms.Design.IUIService)) as IUIService;
                if (uiService == null)
                    throw new ServiceNotAvailableException(typeof(System.Windows.Forms.Design.IUIService));

                IComponentIndexService cis = ServiceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
                if (cis == null)
                    throw new ServiceNotAvailableException(typeof(IComponentIndexService));

                ArrayList entities = new ArrayList();
                // Several connected ids can resolve to the same design component, so each is
                // listed only once.
                foreach (ComponentIdentity usedId in usedControlIDs)
                {
                    object usedObject = cis.GetInstance(usedId);
                    IDesignComponent dc = (usedObject as IComponent).GetDesignComponentForInstance();
                    if (!entities.Contains(dc))
                        entities.Add(dc);
                }

                //Prompt user
                string message = "Deleting this Entry Point may break the following automations: " + Environment.NewLine + Environment.NewLine;

                // Builds a list of names, one per line, between the warning and the question.
                foreach (IDesignComponent ct in entities)
                {
                    message += ct.Name + Environment.NewLine;
                }

                message += Environment.NewLine + "Do you wish to continue?";

                DialogResult res = uiService.ShowMessage(message, "Confirmation", MessageBoxButtons.YesNo);
                // Only an explicit No stops removal; when nothing uses the method, removal
                // proceeds without a prompt.
                if (res == DialogResult.No)
                    return false;
            }

            return true;
        }


        public override bool DeleteSiblingsOnRemove
        {
            get
            {
                // Removing this block also deletes its sibling blocks.
                return true;
            }
        }

        #endregion

        #region IObjectPosition Members

        /// <summary>
        /// The explicit IObjectPosition members read and write the base block's bounds, so both
        /// views always share the same geometry.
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
