/*
 * Draws a parameter-list block on a Northwoods Go diagram. The block has a header image, an
 * editable title, an execution port, one ParamFitting per parameter inside a backdrop rectangle,
 * an add-parameter button and a collapse handle. The parameters live on the ConnectableHost, which
 * is cast to IParamHost. SyncParams rebuilds the fittings from GetParameters every time
 * GetBestWidth runs, so any width or layout pass reconciles them. Adding, renaming, retyping and
 * removing parameters each run inside a designer transaction with component change notifications,
 * and they update the other connection blocks that AutomationDocument reports for the same
 * connectable id. InitializeBlock must run before layout or styling, because it supplies the theme
 * service, the service provider and the execution port.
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
using Northwoods.Go;
using System.Xml;
using System.Xml.XPath;
using RaltaRix;
using System.Runtime.Versioning;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.ComponentModel;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// Subclasses supply the image location, the execution member, the displayed and full parameter
    /// lists, the find-usages id and the full name. This base class owns the visuals, the parameter
    /// editing and persistence.
    /// </summary>
    public abstract class BaseParamBlock : BaseBlockComponent, IQueryRemoveChildren, ICustomRemoveChild, IStyleable, IParamBlock, IDataBlock, IConnectionBlock, ICustomSerialization, IObjectPosition, IDisposable, IContextMenuProvider
	{
		#region Static variables

        /// <summary>
        /// IsValidParamName rejects a name if it contains any of these characters anywhere, after
        /// the optional naming service has been consulted.
        /// </summary>
        protected static readonly char[] mInvalidParamChars = "- ".ToCharArray();
		protected static readonly string[] mReservedParamNames = new string[] {"Result"};
		
		#endregion
		
		#region Member variables
		
		/// <summary>
		/// Backdrop behind the fittings. Layout adds it as a child only while fittings exist, and
		/// LayoutParameters sets its height.
		/// </summary>
		private Northwoods.Go.GoRectangle mParamsRect = null;
		private Northwoods.Go.GoImage mImage = null;

        private IServiceProvider mServiceProvider = null;
		private IAutomationDesigner mAutomationDesigner = null;
		/// <summary>
		/// Model object the block displays. It is null until InitializeBlock, and ParamHost casts
		/// it to IParamHost.
		/// </summary>
		private ConnectableHost mConnectableHost = null;
		/// <summary>
		/// Stays Empty until InitializeBlock or Deserialize sets it. When InitializeBlock is given
		/// a null host, this id must already be set, or it throws.
		/// </summary>
		private ComponentIdentity mUniqueId = ComponentIdentity.Empty;

        protected IAutomationThemeService mAutomationThemeService = null;
		/// <summary>
		/// Created in InitializeBlock. If its MemberInfo is an EventInfo, it acts as the block's
		/// execution out port and Layout places it on the right; otherwise it is the in port placed
		/// on the left.
		/// </summary>
		protected ConnectionPort mExecutionPort = null;
		/// <summary>
		/// Maps each parameter info object to its fitting. SyncParams uses it to tell new
		/// parameters from stale ones.
		/// </summary>
		protected Hashtable mFittingFromParamInfo = new Hashtable();
		/// <summary>
		/// Maps a parameter's ParameterInfo.Name to its fitting, and GetPort looks fittings up
		/// through it. An entry can outlive its info object during a sync, as described in
		/// SyncParams.
		/// </summary>
		protected Hashtable mFittingFromParamName = new Hashtable();
		/// <summary>
		/// Display-ordered list of fittings. LayoutParameters sorts it, and the event handlers use
		/// it to check that a fitting belongs to this block.
		/// </summary>
		protected ArrayList mFittingList = new ArrayList();
		protected ImageButton mAddParamButton = null;
		protected ExtendedGoText mTitle = null;
        protected CollapseBlockHandle mCollapseHandle = null;
		/// <summary>
		/// VerifyCollapsedState clears this for placeholder, deprecated or invalid hosts, and then
		/// Layout no longer adds the collapse handle.
		/// </summary>
		protected bool mCollapsable = true;
		/// <summary>
		/// Restored by Deserialize and applied in InitializeBlock through Collapse.
		/// </summary>
		protected bool mCollapsed = false;
		protected bool mHasError = false;
		
		/// <summary>
		/// GetNextParamName appends a counter to this, giving param1, param2 and so on.
		/// </summary>
		private const string BASE_PARAM_NAME = "param";

        /// <summary>
        /// Element names shared by Serialize and Deserialize. Deserialize looks elements up by
        /// these exact names, so renaming any of them stops saved documents from restoring that
        /// value.
        /// </summary>
        private const string CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId";
		private const string LEFT = "Left";
		private const string TOP = "Top";
        private const string PART_ID = "PartID";
		private const string COLLAPSED = "Collapsed";

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the child objects. Anything that depends on the theme or the service provider
		/// waits for InitializeBlock, because neither is available yet.
		/// </summary>
		public BaseParamBlock()
		{
			Selectable = true;
			DragsNode = false;
			Reshapable = false;
			Resizable = false;
			Movable = true;
			AutoRescales = false;
            
			//
			// Setup the collapse handle.
			//

			mCollapseHandle = new CollapseBlockHandle(this);
			// The handle's collapse and expand events are routed to Collapse and Expand, which
			// update state and relayout.
			mCollapseHandle.Collapsed += new CancelEventHandler(mCollapseHandle_Collapsed);
			mCollapseHandle.Expanded += new CancelEventHandler(mCollapseHandle_Expanded);

			//
			// Setup the image.
			//

			mImage = new Northwoods.Go.GoImage();
			mImage.Selectable = true;
			mImage.Deletable = false;
			mImage.DragsNode = false;
			mImage.Resizable = false;
			mImage.Selectable = false;
			mImage.Movable = false;
			// DragsNode ends up true, so grabbing the image moves the whole block.
			mImage.DragsNode = true;
			
			Add(Image);

            mParamsRect = new Northwoods.Go.GoRectangle();
            mParamsRect.Selectable = false;
            mParamsRect.DragsNode = true;
            mParamsRect.Resizable = false;
            mParamsRect.Deletable = false;
            Add(mParamsRect);

			//
			// Setup the Title object.
			//

			mTitle = new ExtendedGoText();
			mTitle.Reshapable = false;
			mTitle.Resizable = false;
			mTitle.Selectable = false;
			mTitle.DragsNode = true;
			
			Add(mTitle);

			//
			// Setup the AddParamButton.
			//

			Bitmap img1 = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.PlusUp.ico") as Bitmap;
			img1 = ImageHelper.MakeTransparent(img1);
			Bitmap img2 = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design", "RaltaRix.Controls.Design.PlusDown.ico") as Bitmap;
			img2 = ImageHelper.MakeTransparent(img2);

			mAddParamButton = new ImageButton(img1, img2);
			mAddParamButton.Tooltip = "Add parameter";
			mAddParamButton.DragsNode = true;
			mAddParamButton.Selectable = false;
			mAddParamButton.Reshapable = false;
			mAddParamButton.Resizable = false;
			mAddParamButton.Movable = false;
			// Provisional location only; Layout centres the button horizontally and sets its Top.
			mAddParamButton.Location = new PointF(10, 10);

			Add(AddParamButton);

			// The click goes through mAddParamButton_Action, which does nothing while a debug
			// session is running.
			AddParamButton.Action += new Northwoods.Go.GoInputEventHandler(mAddParamButton_Action);
			
			// The title's edit and text events are wired in InitializeBlock, not here.
			Title.Editable = true;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Hook that lets subclasses veto a title change; the base class always allows it.
		/// </summary>
		protected virtual void OnTitleTextChanging(string newText, string oldText, out bool cancel)
		{
			cancel = false;
		}

		/// <summary>
		/// The title width feeds GetBestWidth, so any text change needs a relayout.
		/// </summary>
		protected virtual void OnTitleTextChanged()
		{
			Layout();
		}

		/// <summary>
		/// First asks the user to confirm through CheckParamUsage. It then opens a "Change
		/// parameter type" transaction, raises changing notifications for this block, the host and
		/// the links, and asks ParamHost to change the type. A false result becomes cancel and
		/// cancels the transaction. The fitting's own parameter info is updated afterwards by
		/// fitting_ParamTypeChanging, and only when not cancelled.
		/// </summary>
		protected virtual void OnParamTypeChanging(ParamFitting fitting, Type newType, out bool cancel)
		{
			// Events must come only from fittings this block created in SyncParams.
			if (mFittingList.Contains(fitting) == false)
				throw new ApplicationException("Received ParamChange event from a ParamFitting not in the ParameterList.");

			//
			// Check and notify the user of the new param type
			//	may break automation usages (only in design mode).
			//

			CheckParamUsage(fitting, newType, out cancel);

			if(cancel)
				return;

			// Services are fetched as required, so a missing service fails here before any
			// notification is raised.
			IComponentChangeService serv = Site.GetService<IComponentChangeService>(true);
            IDesignerHost host = Site.GetService<IDesignerHost>(true);
            DesignerTransaction tran = host.CreateTransaction("Change parameter type");
            try
            {
                serv.OnComponentChanging(this, null);
                // The host is notified as well because the parameter itself lives on the host.
                serv.OnComponentChanging(ConnectableHost, null);
                ConnectionBlock.SendLinkChangedEvents(this, serv);

				// ChangeParameterType returning false means the host refused the change, and that
				// refusal is reported to the fitting as a cancel.
				cancel = (ParamHost.ChangeParameterType(fitting.ParamInfo.Name, newType) == false);

				if(cancel)
				{
                    // Setting tran to null stops the finally block from committing a transaction
                    // that was already cancelled.
                    tran.Cancel();
                    tran = null;
				}
				else
				{
					serv.OnComponentChanged(this, null, null, null);
					serv.OnComponentChanged(ConnectableHost, null, null, null);
				}
		
			}
			catch
			{
			    if (tran != null)
			    {
			        tran.Cancel();
			        tran = null;
			    }
			    // Rethrows after cancelling, so undo never records a partial type change.
			    throw;
			}
			finally
			{
			    // Only reached with a live transaction when the type change succeeded.
			    if (tran != null)
			        tran.Commit();
			}
		}

		/// <summary>
		/// Prompts only when the host is an IParamHost exposing a MethodInfo and no debugger is
		/// attached. If automations other than the host's own use the method, a warning is shown.
		/// Otherwise, if the old type cannot be converted to the new one, a softer warning is
		/// shown, for example string to a type that ConvertHelper reports as not convertible.
		/// cancel becomes true only when the user answers No.
		/// </summary>
		protected void CheckParamUsage(ParamFitting fitting, Type newType, out bool cancel)
		{
			cancel = false;

			IParamHost host = ConnectableHost as IParamHost;

			if(host == null)
				return;

			MethodInfo mi = host.GetMethodInfo();

			if(mi != null)
			{
				IUIService svc = mServiceProvider.GetService<IUIService>(true);
				IUsageHelperService usageSvc = Site.GetService<IUsageHelperService>(true);
				IAutomationDebugger debugger = Site.GetService<IAutomationDebugger>(true);

				// While debugging, the change goes ahead with no confirmation.
				if(debugger.IsAttached)
					return;

				IEnumerable<ComponentIdentity> usages;

				// A usage that comes only from the host's own automator does not count, so the
				// warning appears only when other automations use the method.
				if(usageSvc.IsMemberUsed(ConnectableHost.Automator, mi, out usages) && usages.Any(id => id != ConnectableHost.Automator.UniqueId))
				{
					string msg = "One or more automations use this method.  Changing a parameter type may break some connections.";
					msg += Environment.NewLine + Environment.NewLine + "Do you wish to continue?";

					DialogResult rslt = svc.ShowMessage(msg, "Confirmation", MessageBoxButtons.YesNo);

					if(rslt == DialogResult.No)
					{
						cancel = true;
						return;
					}
				}
				else if(ConvertHelper.CanConvert(fitting.ParamInfo.ParameterType, newType) == false)
				{
					// Reached when no outside usages exist; the prompt appears only if the
					// existing values cannot be converted to the new type.
					string msg = "Changing this parameter type may result in breaking automation links.";
					msg += Environment.NewLine + Environment.NewLine + "Do you wish to continue?";

					DialogResult rslt = svc.ShowMessage(msg, "Confirmation", MessageBoxButtons.YesNo);

					if(rslt == DialogResult.No)
					{
						cancel = true;
						return;
					}
				}
			}
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Forwards the text's cancelable change event to the overridable hook.
		/// </summary>
		private void Title_TextChanging(object sender, CancelTextChangeEventArgs e)
		{
			bool cancel;
			OnTitleTextChanging(e.NewText, e.OldText, out cancel);
			e.Cancel = cancel;
		}

		/// <summary>
		/// Relayouts this block, then raises changed notifications for every block showing the same
		/// connectable, and for their hosts, and relayouts each one so it picks up the new title.
		/// </summary>
		private void Title_TextChanged(object sender, EventArgs e)
		{
			OnTitleTextChanged();

			IComponentChangeService svc = Site.GetService<IComponentChangeService>(true);

            foreach (IConnectionBlock block in GetAssociatedBlocks())
				{
					svc.OnComponentChanged(block, null, null, null);
					svc.OnComponentChanged(block.ConnectableHost, null, null, null);
				
					//
					// Always call layout on block to recalc.
					//

					BaseBlock b = block as BaseBlock;

					if(b != null)
						b.Layout();
				}
		}

		/// <summary>
		/// The edit status service is optional. Suspend here pairs with Resume in
		/// Title_EditComplete for the span of the inline edit.
		/// </summary>
		private void Title_EditStarting(object sender, CancelEventArgs e)
		{
			//
			// Suspend the edit status service while the user is
			//	editing the block title.
			//

			IEditStatusService srv = mServiceProvider.GetService<IEditStatusService>(false);

			if(srv != null)
				srv.Suspend();
		}

		private void Title_EditComplete(object sender, EventArgs e)
		{
			// resume edit status service
			IEditStatusService srv = mServiceProvider.GetService<IEditStatusService>(false);

			if(srv != null)
				srv.Resume();
		}

		/// <summary>
		/// If the change is accepted, the new type is written into the fitting's
		/// DynamicParameterInfo. The cast throws if ParamInfo is any other kind of parameter info.
		/// </summary>
		private void fitting_ParamTypeChanging(object sender, CancelParamTypeChangeArgs e)
		{
			bool cancel;
            var fitting = (ParamFitting) sender;
			OnParamTypeChanging(fitting, e.NewParamType, out cancel);
			e.Cancel = cancel;

			if(cancel == false)
			{
				((DynamicParameterInfo)fitting.ParamInfo).SetParameterType(e.NewParamType);
			}
		}

		/// <summary>
		/// A new type label can change the shared type column width, so the whole block is laid out
		/// again.
		/// </summary>
		private void fitting_ParamTypeChanged(object sender, EventArgs e)
		{
			Layout();
		}

		/// <summary>
		/// Validation runs in order: empty name, then invalid identifier or characters, then
		/// duplicate. The first failure shows a message box, cancels the rename and stops.
		/// </summary>
		private void fitting_ParamRenaming(object sender, CancelParamRenameArgs e)
		{
			//
			// Check for empty name
			//

			if(e.NewName.Length == 0)
			{
                MessageBox.Show("Parameter name must be at least 1 character long.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
                return;
			}

			//
			// Check for valid or reserved params names
			//

			if(!IsValidParamName(e.NewName))
			{
				MessageBox.Show($"'{e.NewName}' is not a valid parameter name.", "Information",
				                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel = true;
                return;
			}

			//
			// Check for duplicate param name
			//

            var dupParam = GetAllParameters().Where(param => param != e.ParameterInfo && (param.AliasName == e.NewName || (e.ParameterInfo.IsOut && e.NewName == "Result")));

            // Another parameter conflicts if its AliasName equals the new name. When the renamed
            // parameter is an out parameter and the new name is "Result", every other parameter
            // counts as a conflict, so that rename is rejected whenever a second parameter exists.
            if (dupParam.Any()) {
				MessageBox.Show("There is already a parameter with that name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
                return;
            }
        }

		/// <summary>
		/// Runs inside a "Rename parameter" transaction. For each block tied to this fitting, it
		/// raises changing notifications and aligns the SubProperty of a CustomConnectionBlock. It
		/// then renames the parameter on ParamHost and raises changed notifications with a
		/// relayout. Placing the rename between the two loops lets undo capture the before and
		/// after states.
		/// </summary>
		private void fitting_ParamRenamed(object sender, ComponentRenameEventArgs e)
		{
            var fitting = e.Component as ParamFitting;

			if(mFittingList.Contains(fitting) == false)
				throw new ApplicationException("Received ParamRenamed event from a ParamFitting not in the ParameterList.");

			IComponentChangeService cserv =  Site.GetService<IComponentChangeService>(true);
            IDesignerHost host = Site.GetService<IDesignerHost>(true);
            DesignerTransaction tran = host.CreateTransaction("Rename parameter");
            try
            {

                // Contains this block itself plus the blocks whose host matches the fitting's type
                // and parameter name.
                ICollection<IConnectionBlock> blocks = GetAssociatedBlocks(fitting);

                foreach (IConnectionBlock block in blocks)
                {
                    cserv.OnComponentChanging(block, null);

                    //This may not be needed as changes on connected connectableHost is notified from InternalConnectionSite.
                    cserv.OnComponentChanging(block.ConnectableHost, null);
                    ConnectionBlock.SendLinkChangedEvents((IGoNode)block, cserv);
                    //Sync subprope with parameter name for the connection blocks.
                    //This is required as sub property is set to param name at runtime(in OnParamBlockFit of UiAutomator.cs)
                    var cBlock = block as CustomConnectionBlock;
                    // SubProperty is overwritten only when it is already set and differs from the
                    // fitting's current text; an empty SubProperty stays empty.
                    if (cBlock != null && String.IsNullOrEmpty(cBlock.ConnectableHost.SubProperty) == false
                        && cBlock.ConnectableHost.SubProperty != fitting.ParamText.Text)
                    {
                        cBlock.ConnectableHost.SubProperty = fitting.ParamText.Text;
                    }

                }
                // The host renames by the old and new names carried in the event args.
                ParamHost.RenameParameter(e.OldName, e.NewName);

                foreach (IConnectionBlock block in blocks)
                {
                    cserv.OnComponentChanged(block, null, null, null);
                    cserv.OnComponentChanged(block.ConnectableHost, null, null, null);

                    //
                    // Always call layout on block to recalc.
                    //

                    BaseBlock b = block as BaseBlock;

                    if (b != null)
                        b.Layout();
                }
            }
            catch
            {
                tran.Cancel();
                throw;
            }
            finally
            {
                if (tran != null)
                {
                    tran.Commit();
                    tran = null;
                }
            }
		}

		/// <summary>
		/// Default new parameter is a string named by GetNextParamName; subclasses override this to
		/// choose differently.
		/// </summary>
		protected virtual void OnAddParam()
		{
		    AddParam(GetNextParamName(), typeof (string));
		}

		/// <summary>
		/// Adding parameters is blocked while the debugger bridge reports an active debug session.
		/// </summary>
		private void mAddParamButton_Action(object sender, Northwoods.Go.GoInputEventArgs e)
		{
            var service =  Site.GetService<IAutomationDebuggerBridge>(true);

			if(service.IsDebugging)
                return;

			OnAddParam();
		}

		private void mCollapseHandle_Collapsed(object sender, CancelEventArgs e)
		{
			Collapse();
		}

		private void mCollapseHandle_Expanded(object sender, CancelEventArgs e)
		{
			Expand();
		}

		/// <summary>
		/// Passes the automator id and this block's connectable id, both as strings, so the
		/// debugger stops at this block.
		/// </summary>
		private void RunToHere_Click(object sender, EventArgs e)
		{
            var service = ServiceProvider.GetService<IAutomationDebuggerService>(true);
            service.RunToBlock(AutomationDocument.Automator.UniqueId.ToString(), ConnectableUniqueId.ToString());
		}
		
		#endregion

		#region Private methods

		/// <summary>
		/// Runs inside a "Remove parameter" transaction. When the host's document is an
		/// AutomationDocument and AllowEmptyChildBlocks is false, it deletes dependent custom
		/// blocks. It then removes the parameter from the host using the fitting's text, relayouts,
		/// and raises changed notifications for every associated block.
		/// </summary>
		private void RemoveParameter(ParamFitting fitting)
		{
			//
			// Support for transactions and undo/redo
			//

			IComponentChangeService cserv =  Site.GetService<IComponentChangeService>(true);

            IDesignerHost host = Site.GetService<IDesignerHost>(true);
			
			DesignerTransaction tran = host.CreateTransaction("Remove parameter");

            try
            {
                // A missing host, automator or document leaves doc null, which skips the
                // dependent-block cleanup.
                AutomationDocument doc = ConnectableHost?.Automator?.AutomationDocument as AutomationDocument;
                ICollection<IConnectionBlock> blocks = null;

                if (doc != null)
                {
                    //
                    // Remove any blocks associated with this parameter fitting (unless param
                    //  block).
                    //

                    blocks = GetAssociatedBlocks();

                    if (blocks != null)
                    {
                        // With the default AllowEmptyChildBlocks of true this loop never runs;
                        // only subclasses that return false delete dependent blocks.
                        if (AllowEmptyChildBlocks == false)
                        {
                            foreach (IConnectionBlock block in blocks)
                            {
                                cserv.OnComponentChanging(block, null);
                                //This may not be needed as changes on connected connectableHost is notified from InternalConnectionSite.
                                cserv.OnComponentChanging(block.ConnectableHost, null);
                                ConnectionBlock.SendLinkChangedEvents((IGoNode)block, cserv);
                                var customBlock = block as CustomConnectionBlock;

                                if (customBlock != null)
                                {
                                    // A custom block is deleted when its member has the
                                    // parameter's name, or when any host in its parent chain has
                                    // that parameter as its ParentMemberName.
                                    if (fitting.ParamInfo.Name == block.ConnectableHost.MemberInfo.Name
                                        || IsAssociatedWithParameter(block.ConnectableHost, fitting.ParamInfo.Name))
                                        doc.Remove(customBlock);
                                }
                            }
                        }
                    }
                }

                //
                // Remove parameter from local and remote lists.
                //

                ParamHost.RemoveParameter(fitting.ParamText.Text);

                // Layout
                Layout();

                // Associated blocks get changed notifications after the parameter is gone, so the
                // designer records their new state.
                if (blocks != null)
                {
                    foreach (IConnectionBlock block in blocks)
                    {
                        cserv.OnComponentChanged(block, null, null, null);
                        cserv.OnComponentChanged(block.ConnectableHost, null, null, null);
                    }
                }
            }
            catch
			{
                // Cancelled and set to null, so the finally block does not commit.
                tran.Cancel();
			    tran = null;
				throw;
			}
            finally
            {
                if (tran != null)
                {
                    tran.Commit();
                }
			}
		}
		
		/// <summary>
		/// The UI bridge is optional. The search uses the subclass's find-usages id and whether the
		/// host is hosting a service.
		/// </summary>
		private void FindUsages(object sender, EventArgs e)
		{
			IAutomationUIBridge bridge = ServiceProvider.GetService(typeof(IAutomationUIBridge)) as IAutomationUIBridge;
			
			if (bridge != null)
			{
				bridge.FindUsages(GetFindUsagesId(), ConnectableHost.IsHostingService());
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Placeholder, deprecated or invalid hosts are forced expanded and non-collapsible.
		/// Because InitializeBlock calls this before applying mCollapsed, a saved collapsed state
		/// is ignored for them.
		/// </summary>
		private void VerifyCollapsedState()
		{
			if (ConnectableHost.IsPlaceholder || ConnectableHost.IsDeprecated || ConnectableHost.IsValid == false)
			{
				mCollapsable = false;
				mCollapsed = false;
			}
		}

		/// <summary>
		/// Tries param1 and counts upward until the name is not among the host's property alias
		/// names. For example, with aliases {param1, param2, x} it returns param3. The comparison
		/// is exact and case-sensitive.
		/// </summary>
		protected string GetNextParamName()
		{
			var index = 1;
			string param = $"{BASE_PARAM_NAME}{index}";
			
			var paramNames = GetParamAliasNames();
			
			while (paramNames.Contains(param))
			{
				index++;
                var baseName = $"{BASE_PARAM_NAME}";
				param = $"{baseName}{index}";
			}

			return param;
		}

		/// <summary>
		/// All blocks in the document registered under this block's connectable id.
		/// </summary>
		protected virtual ICollection<IConnectionBlock> GetAssociatedBlocks()
		{
			return AutomationDocument.GetBlocksForConnectableId(ConnectableUniqueId);
		}

		/// <summary>
		/// Always keeps this block, and keeps the others only when IsAssociatedToParameter matches.
		/// The result is a snapshot array.
		/// </summary>
		protected virtual ICollection<IConnectionBlock> GetAssociatedBlocks(ParamFitting parameterFitting)
		{
            var associatedBlocks = GetAssociatedBlocks();
			
			return associatedBlocks.Where(block => block == this || IsAssociatedToParameter(block, parameterFitting)).ToArray();
		}

		/// <summary>
		/// A block matches when its host's instance type equals the fitting's parameter type and
		/// its ParentMemberName equals the parameter's name.
		/// </summary>
		protected virtual bool IsAssociatedToParameter(IConnectionBlock block, ParamFitting parameterFitting)
		{
			return block.ConnectableHost != null
			       && block.ConnectableHost.InstanceType == parameterFitting.ParamType
			       && block.ConnectableHost.ParentMemberName == parameterFitting.ParamInfo.Name;
		}

		/// <summary>
		/// Alias names of the host's dynamic properties. GetNextParamName checks candidates against
		/// this list.
		/// </summary>
		protected virtual List<string> GetParamAliasNames()
		{
			var result = new List<string>();

			foreach (DynamicPropertyInfo param in ConnectableHost.DynamicMembers.GetProperties())
				result.Add(param.AliasName);

			return result;
		}

		/// <summary>
		/// First tries a dynamic parameter whose alias equals the name, then falls back to a
		/// non-dynamic parameter matched by Name. It returns null when neither matches.
		/// </summary>
		protected IParamFitting GetFittingByParamName(string paramName)
		{
			var parms = GetFittings().ToList();

			var exactMatch = parms.FirstOrDefault(f => f.ParamInfo is DynamicParameterInfo && ((DynamicParameterInfo)f.ParamInfo).AliasName == paramName);

		    return exactMatch ?? parms.FirstOrDefault(f => f.ParamInfo is DynamicParameterInfo == false && f.ParamInfo.Name == paramName);
		}

		/// <summary>
		/// Reconciles the fittings with GetParameters. existing starts with every known info
		/// object, and each one still present is struck off. New info objects get a themed fitting
		/// with handlers, and the leftovers are torn down. canRename records that a new info object
		/// reused a name already mapped, for example parameter "a" replaced by a fresh info object.
		/// The new fitting has already taken the "a" entry, so the stale removal must not delete
		/// it. The flag applies to the whole pass.
		/// </summary>
		protected void SyncParams()
		{
            var canRename = false;
            var paramInfos = GetParameters();
            var existing = new ArrayList(mFittingFromParamInfo.Keys);

            foreach (DynamicParameterInfo param in paramInfos)
			{
				var fitting = mFittingFromParamInfo[param] as ParamFitting;
                var paramInfo = (ParameterInfo) param;
                if (fitting == null)
				{
					fitting = new ParamFitting(param, ConnectableHost);
					
					// Needs mAutomationThemeService, so SyncParams, and GetBestWidth with it, must
					// not run before InitializeBlock.
					fitting.TypeLabel.TextColor = mAutomationThemeService.ParamBlockBodyTextColor;
					fitting.ParamText.TextColor = mAutomationThemeService.ParamBlockBodyTextColor;
					fitting.BackColor = mAutomationThemeService.ParamBlockBodyColor;
					
					fitting.ParamTypeChanging += fitting_ParamTypeChanging;
					fitting.ParamTypeChanged += fitting_ParamTypeChanged;
					fitting.ParamRenaming += fitting_ParamRenaming;
					fitting.ParamRenamed += fitting_ParamRenamed;
					
					if(mFittingFromParamName.ContainsKey(paramInfo.Name))
						canRename = true;
					
					mFittingFromParamInfo.Add(param, fitting);
					mFittingList.Add(fitting);
					mFittingFromParamName[paramInfo.Name] = fitting;
				}
				else
				{
					existing.Remove(param);
				}

                // Out parameters have their info replaced on every sync, so that their type is
                // resolved again.
                if (paramInfo.IsOut) // Force deserialize of OUT parameters to resolve the Type.
                {
                    fitting.ReplaceParamInfo(param);
                }

            }

			foreach (DynamicParameterInfo param in existing)
			{
				var fitting = (ParamFitting)mFittingFromParamInfo[param];

                fitting.ParamRenaming -= fitting_ParamRenaming;
                fitting.ParamRenamed -= fitting_ParamRenamed;
                fitting.ParamTypeChanging -= fitting_ParamTypeChanging;
                fitting.ParamTypeChanged -= fitting_ParamTypeChanged;

                mFittingFromParamInfo.Remove(param);
				
				if(canRename == false)
					mFittingFromParamName.Remove(((ParameterInfo) param).Name);

                // The stale fitting's links are cleaned up against the document before the fitting
                // leaves the block.
                LinqExtension.ForEach<AutomationLink>(fitting.Links, link => link.DoCleanup(AutomationDocument), false);

				mFittingList.Remove(fitting);
				// Removes the fitting from this group's children; fittings are added as children
				// in LayoutParameters.
				Remove(fitting);
			}
		}
        #endregion

		#region Protected virtual methods

		/// <summary>
		/// Stretches ParamsRect across the block from top, sorts the fittings, and stacks them with
		/// FittingVerticalPadding between them. Each fitting gets the block width minus padding and
		/// border on both sides, plus the shared type column width. For example, starting at 100
		/// with two fittings 16 high and padding 4, the second sits at 120 and the rectangle is 40
		/// high.
		/// </summary>
		protected virtual void LayoutParameters(float top)
		{
			ParamsRect.Left = mRect.Left;
			ParamsRect.Top = top;
			ParamsRect.Width = mRect.Width;

			mFittingList.Sort(new ParamFittingComparer());

			float maxParamTypeWidth = GetMaxParamTypeWidth();

			top = ParamsRect.Top;

			// Layout each param in the fitting list.
			foreach (ParamFitting fitting in mFittingList)
			{
				// Fittings created by SyncParams only become children at this point.
				if (Contains(fitting) == false)
					Add(fitting);

				fitting.Left = mRect.Left + mAutomationThemeService.GeneralPadding + BorderWidth;
				fitting.Top = top;
				fitting.TypeLabel.Top = top;
				fitting.ParamText.Top = top;

				fitting.Layout(mRect.Width - (mAutomationThemeService.GeneralPadding * 2) - (BorderWidth * 2), maxParamTypeWidth);
				// Label and text offsets are applied after fitting.Layout, which may have moved
				// them.
				fitting.TypeLabel.Top = top + mAutomationThemeService.FittingFontVerticalOffset;
				fitting.ParamText.Top = top + mAutomationThemeService.FittingFontVerticalOffset;

				top = fitting.Bottom + mAutomationThemeService.FittingVerticalPadding;
			}

			ParamsRect.Height = top - ParamsRect.Top;
		}
		
		/// <summary>
		/// Returns the widest type label width of all of the fittings.
		/// </summary>
		protected virtual float GetMaxParamTypeWidth()
		{
			// Returns 0 when there are no fittings.
			float maxTypeWidth = 0f;

			foreach (ParamFitting fitting in mFittingList)
			{
				if (maxTypeWidth < fitting.TypeLabel.Width)
					maxTypeWidth = fitting.TypeLabel.Width;
			}

			return maxTypeWidth;
		}

		/// <summary>
		/// The naming service is optional; without it only the character check applies. An empty
		/// name passes here, but fitting_ParamRenaming rejects it first.
		/// </summary>
		protected virtual bool IsValidParamName(string paramName)
		{
            //
            // Check that the param is a valid identifier in this language.
            //

			INamingService svc = mServiceProvider.GetService<INamingService>(false);

            if(svc != null && svc.IsValidName(paramName) == false)
				return false;

		    //
			// Check for invalid Params
			//

			foreach (char ch in mInvalidParamChars)
			{
				if (paramName.IndexOf(ch) != -1)
					return false;
			}

			return true;
		}

		#endregion

		#region Layout

		/// <summary>
		/// The width comes from GetBestWidth, which also syncs the fittings. Event blocks place the
		/// image, then the title, with the execution port at the right. Other blocks place the port
		/// at the left, then the image and the title. Parameters follow the header, the add button
		/// sits below them, and the height ends after the button. A collapsed block keeps only its
		/// header.
		/// </summary>
		public override void Layout(float width)
		{
			bool hasParams = mFittingFromParamInfo.Count > 0;
			bool isEventBlock = mExecutionPort.MemberInfo is EventInfo;

			if (hasParams)
				Add(ParamsRect);
			else
				Remove(ParamsRect);

			mRect.Width = GetBestWidth() + mAutomationThemeService.ParamBlockWidthPadding + (mAutomationThemeService.GeneralPadding * 2) + (BorderWidth * 2);

			if (isEventBlock)
			{
				// Vertical inset of the header in event blocks: spacing plus padding plus border.
				float headerOffset = Spacing + mAutomationThemeService.GeneralPadding + BorderWidth;

				Image.Position = new PointF(mRect.Left + mAutomationThemeService.GeneralPadding + BorderWidth, mRect.Top + headerOffset);
				Image.Top += mAutomationThemeService.ParamBlockHeaderVerticalPadding;
				Title.Center = Image.Center;
				Title.Left = Image.Right + mAutomationThemeService.GeneralPadding;
				mExecutionPort.Center = Title.Center;
				mExecutionPort.Right = mRect.Right - (Spacing + mAutomationThemeService.GeneralPadding + BorderWidth);
			}
			else
			{
				Image.Position = new PointF(mRect.Left + (Spacing * 2) + mExecutionPort.Width + mAutomationThemeService.GeneralPadding, mRect.Top + Spacing + mAutomationThemeService.GeneralPadding);
				Image.Top += mAutomationThemeService.ParamBlockHeaderVerticalPadding;
				mExecutionPort.Center = Image.Center;
				mExecutionPort.Left = mRect.Left + BorderWidth + mAutomationThemeService.GeneralPadding + mAutomationThemeService.LeftPortMargin;
				Image.Left = mExecutionPort.Right + (Spacing * 2);
				Title.Center = Image.Center;
				Title.Left = Image.Right + mAutomationThemeService.GeneralPadding;
			}

			float paramsTop = Image.Bottom + mAutomationThemeService.ParamBlockHeaderVerticalPadding;

			if (hasParams)
				LayoutParameters(paramsTop + 8f);

			// Centres the button horizontally only; its Top is set below depending on state.
			AddParamButton.Center = mRect.Center;

			// When collapsed, the button is hidden and the rectangle and every fitting are folded
			// onto the block's top edge.
			if (Collapsed)
			{
				AddParamButton.Visible = false;
				ParamsRect.Top = mRect.Top;
				ParamsRect.Height = 0f;

				foreach (ParamFitting fitting in mFittingList)
				{
					fitting.Top = mRect.Top;
					fitting.Collapse();
				}
			}

			if (Collapsed)
				AddParamButton.Top = mRect.Top;
			else if (hasParams)
				AddParamButton.Top = ParamsRect.Bottom + mAutomationThemeService.ParamAddButtonVerticalPadding;
			else
				AddParamButton.Top = Image.Bottom + mAutomationThemeService.ParamAddButtonVerticalPadding;

			// Collapsed height mirrors the image's top inset below it. For example, an image 24
			// high placed 10 below the block top gives a height of 44.
			mRect.Height = Collapsed
				? Image.Height + ((Image.Top - mRect.Top) * 2f)
				: AddParamButton.Bottom + mAutomationThemeService.ParamAddButtonVerticalPadding - mRect.Top;

			if (mCollapsable)
			{
				Add(mCollapseHandle);

				// Event blocks move the handle 11 units left; other blocks move it 2 units right.
				float handleOffset = isEventBlock ? -11 : 2;

				mCollapseHandle.Right = mRect.Right - (BorderWidth + mAutomationThemeService.GeneralPadding) + handleOffset;
				mCollapseHandle.Top = Title.Top + 1f;
			}
		}

		/// <summary>
		/// Left empty, so changes to child objects never trigger layout; layout happens only
		/// through Layout.
		/// </summary>
		public override void LayoutChildren(Northwoods.Go.GoObject childchanged)
		{
		}

		#endregion
		
		#region IQueryRemoveChildren Members
		
		/// <summary>
		/// Refuses if any child is not a ParamFitting, or if any child is the out parameter
		/// "Result". Otherwise it asks for confirmation listing the names, for example "a, b" for
		/// parameters a and b.
		/// </summary>
		public bool CanRemoveChildren(Northwoods.Go.GoObject[] children)
		{
			bool first = true;
			bool reserved = false;
			string msg = string.Empty;

			foreach (Northwoods.Go.GoObject child in children)
			{
                var fitting = child as ParamFitting;

                if (fitting == null)
					return false;

				if(fitting.ParamInfo.IsOut && fitting.ParamText.Text == "Result")
					reserved = true;

				if(first)
					first = false;
				else
					msg += ", ";
			
				msg += fitting.ParamText.Text;
			}

			if(reserved)
			{
				MessageBox.Show(string.Format("'Result' cannot be deleted."), "Information",
				                MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}

			DialogResult rslt = MessageBox.Show("Are you sure you wish to delete the following parameters:\r\n\r\n" + msg, "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

			return (rslt == DialogResult.Yes);
		}
		
		#endregion
		
		#region ICustomRemoveChild Members
		
		/// <summary>
		/// Each removal runs its own transaction through RemoveParameter, and the block is laid out
		/// once at the end. A child that is not a fitting throws, and the children before it have
		/// already been removed.
		/// </summary>
		public void Removing(Northwoods.Go.GoObject[] children)
		{
            foreach (Northwoods.Go.GoObject child in children)
		    {
		        var fitting = child as ParamFitting;

		        if (fitting == null)
					throw new InvalidCastException("Child objects removed from ParamBlock must be of type ParamFitting.");

				RemoveParameter(fitting);
			}

			Layout();
		}
		
		#endregion
		
		#region Public methods and properties

		/// <summary>
		/// Validates the arguments, then inside an "Add parameter" transaction adds the parameter
		/// to the host. UseInputParams true makes it an input parameter; false makes it an output
		/// parameter. It then lays out at the best width, which syncs in the new fitting, and
		/// commits. The new fitting is found again by name. A host that is not an IParamHost
		/// returns null before the commit, and the transaction is then only disposed.
		/// </summary>
		public virtual IParamFitting AddParam(string paramName, Type paramType)
		{
			if(string.IsNullOrEmpty(paramName))
				throw new ArgumentNullException("paramName");

			if(paramType == null)
				throw new ArgumentNullException("paramType");

			IComponentChangeService serv = Site.GetService<IComponentChangeService>(true);

			if(serv == null)
				throw new ServiceNotAvailableException(typeof(IComponentChangeService));

			IDesignerHost host = Site.GetService<IDesignerHost>(true);

			if(host == null)
				throw new ServiceNotAvailableException(typeof(IDesignerHost));

			DesignerTransaction tran = host.CreateTransaction("Add parameter");

            try
            {
                // This descriptor is reported as the changed member of the host; it is null if the
                // host has no "Controls" property.
                PropertyDescriptor pd = TypeDescriptor.GetProperties(ConnectableHost)["Controls"];


                serv.OnComponentChanging(this, null);
                serv.OnComponentChanging(ConnectableHost, null);

                if (!(ConnectableHost is IParamHost host1))
				    return null;

                host1.AddParameter(paramName, paramType, UseInputParams, !UseInputParams);

                float w = GetBestWidth();

                Layout(w);

                serv.OnComponentChanged(this, null, null, null);
                serv.OnComponentChanged(ConnectableHost, pd, null, null);

                tran.Commit();
            }
            catch
            {
                tran.Cancel();
                throw;
            }
            finally
            {
                ((IDisposable)tran)?.Dispose();
            }

            return GetFittingByParamName(paramName);
		}

		/// <summary>
		/// Property ports are looked up by the parameter's Name, not its alias. Any event or method
		/// name gets the execution port, and other member types get null.
		/// </summary>
		public virtual IConnectionPort GetPort(string memberName, MemberTypes memberType, bool inPort, ComponentIdentity memberComponentId)
		{
			//
			// Params are targets only.
			//

			IConnectionPort port = null;

			if (memberType == MemberTypes.Property)
			{
				var paramFitting = mFittingFromParamName[memberName] as IParamFitting;

				if(paramFitting != null)
					port = paramFitting.Port;
            }
			else if (memberType == MemberTypes.Event || memberType == MemberTypes.Method)
			{
				// Match any member name
				port = mExecutionPort;
			}

			return port;
		}


		/// <summary>
		/// Syncs first, then returns the widest of the header and every fitting's best width. The
		/// header width is padding, image, border and title, plus four spacings and the port.
		/// </summary>
		public override float GetBestWidth()
		{
			SyncParams();
			
			float w = (mAutomationThemeService.GeneralPadding * 2) + Image.Width + (BorderWidth * 2) + Title.Width + (Spacing * 4) + mExecutionPort.Width;

			float maxTypeWidth = GetMaxParamTypeWidth();

			foreach (ParamFitting fitting in mFittingFromParamInfo.Values)
			{
				float fw = fitting.GetBestWidth(maxTypeWidth);
				
				if (fw > w)
					w = fw;
			}

			return w;
		}
		
		/// <summary>
		/// Runs even if the block is already collapsed. It records the state, updates the handle's
		/// appearance and relayouts.
		/// </summary>
		public virtual void Collapse()
		{
			foreach (ParamFitting param in mFittingList)
			{
				param.Left = mRect.Left;
				param.Collapse();
			}
			
			AddParamButton.Visible = false;
			
			mCollapsed = true;
			
			if(mCollapseHandle != null)
				mCollapseHandle.SetCollapsedState(mCollapsed);
			
			Layout();
		}

		/// <summary>
		/// After relayout, every link on every fitting is restored. The cast assumes each link is
		/// an AutomationLink and throws otherwise.
		/// </summary>
		public virtual void Expand()
		{
			if(mCollapsed == false)
				return;
			
			foreach (ParamFitting param in mFittingList)
			{
				param.Expand();
			}
			
			AddParamButton.Visible = true;
			
			mCollapsed = false;

			Layout();
			
			foreach (ParamFitting fitting in mFittingList)
			{
				foreach (Northwoods.Go.IGoLink link in fitting.Links)
				{
					AutomationLink linkNote = (AutomationLink)link;
					linkNote.RestoreLink();
				}
			}
		}

		/// <summary>
		/// Delegates to the host.
		/// </summary>
		public virtual bool RequiresExecution => ConnectableHost.RequiresExecution;

		/// <summary>
		/// True when any incoming link is an execution link.
		/// </summary>
		public virtual bool ExecutionConnected => IncomingLinks.Any(l => l.IsExecutionLink);
		#endregion

		/// <summary>
		/// Public entry point that completes setup and then the first layout.
		/// </summary>
		public void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
		{
			InitializeBlock(connectableHost, serviceProvider, initialCreate);
			
			Layout();
		}
		
        /// <summary>
        /// Order matters: host resolution, services, image, execution port, title events, collapsed
        /// state, add button enablement, then style. Later steps use the theme service and service
        /// provider set earlier.
        /// </summary>
        public virtual void InitializeBlock(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}

            //
            // Check what blocks are associated to this connectable host and set state (if it is not
            // already being serialized).
            //

            if (connectableHost == null)
            {
                // A null host means the block was restored from saved data. The host is looked up
                // by the id that Deserialize read, and it must be an IParamHost.
                var svc = serviceProvider.GetService<IComponentIndexService>(true);

                if(mUniqueId == ComponentIdentity.Empty)
                    throw new NullReferenceException("Connectable and ComponentUniqueId are invalid.");

                mConnectableHost = (ConnectableHost)svc.GetInstance(mUniqueId);

                if (mConnectableHost is IParamHost == false)
                    throw new InvalidCastException("ConnectableHost for ParamBlock must be of type IParamHost.");
            }
            else
            {
                mConnectableHost = connectableHost as ConnectableHost;
                // With a supplied host, the id is taken from that host.
                mUniqueId = ExtendedProperty.GetUniqueId(mConnectableHost);
            }

            //
            // Get services
            //

            mAutomationThemeService = serviceProvider.GetService<IAutomationThemeService>(true);
            mAutomationDesigner = serviceProvider.GetService<IAutomationDesigner>(true);

            mServiceProvider = serviceProvider;

			var imageLocation = GetImageLocation();
			
			// An empty location leaves the image without a bitmap. A loaded icon is fixed at 24 by
			// 24.
			if(imageLocation != String.Empty)
			{
				Bitmap icon = ImageHelper.GetImageFromEmbeddedFile(imageLocation) as Bitmap;
				icon = ImageHelper.MakeTransparent(icon);
				Image.Image = icon;
				
				Image.Size = new SizeF(24, 24);
			}
			

            //
            // Get execution member (abstract) and create ConnectionPort.
            //

            MemberInfo executionMember = GetExecutionMember();
			
            // The port is flagged as a method port when the execution member is a method.
            mExecutionPort = new ConnectionPort(executionMember.MemberType == MemberTypes.Method, executionMember, ConnectableUniqueId, mServiceProvider);
            
            Add(mExecutionPort);

			Title.Font = mAutomationThemeService.GetFont(mAutomationThemeService.TitleFontSize, FontStyle.Regular);
			Title.EditStarting += Title_EditStarting;
			Title.EditComplete += Title_EditComplete;
			Title.TextChanging += Title_TextChanging;
			Title.TextChanged += Title_TextChanged;

			VerifyCollapsedState();
			
			// Applies a saved collapsed state, unless VerifyCollapsedState has just cleared it.
			if(mCollapsed)
				Collapse();

			IAutomationUIBridge bridge = mServiceProvider.GetService<IAutomationUIBridge>(true);



			// The add button is disabled when the designer identified by the connectable's parent
			// id is read-only.
			AddParamButton.ActionEnabled = !bridge.IsDesignerReadOnly(mUniqueId.ParentId);


			UpdateStyle();
        }


		/// <summary>
		/// Called after MasterBlock has been changed and all events handled.
		/// </summary>
		public void Resync()
		{
        }
		
        /// <summary>
        /// Override base to return virtual string.
        /// </summary>
        abstract protected string GetImageLocation();

		/// <summary>
		/// Returns the member whose execution must have fired before invoking this
		/// block - event or method.
		/// </summary>
		protected abstract MemberInfo GetExecutionMember();

		/// <summary>
		/// Return the runtime parameters that are defined by the master
		/// block model (e.g. method, event, property).
		/// </summary>
		protected abstract DynamicParameterInfo[] GetParameters();

		/// <summary>
		/// Full parameter list that the duplicate-name check runs against, which may differ from
		/// the displayed list.
		/// </summary>
		protected abstract DynamicParameterInfo[] GetAllParameters();

		protected abstract ComponentIdentity GetFindUsagesId();

		public abstract string FullName { get; }

		#region Public properties

		/// <summary>
		/// Returns the image which represents this parameter block.
		/// </summary>
		public Northwoods.Go.GoImage Image
		{
			get { return mImage; }
		}

		/// <summary>
		/// Returns the button which adds a param to the node.
		/// </summary>
		public ImageButton AddParamButton
		{
			get { return mAddParamButton; }
		}

		/// <summary>
		/// Returns the object that displays the title of the block.
		/// </summary>
		public ExtendedGoText Title
		{
			get { return mTitle; }
		}

		/// <summary>
		/// Returns the rectangle that surrounds the parameters.
		/// </summary>
		public Northwoods.Go.GoRectangle ParamsRect
		{
			get { return mParamsRect; }
		}

		public virtual void OnRemove()
		{
		}

		public virtual void EnableKeyExceptionHandling()
		{
		}

		public void OnShow()
		{
		}

		#endregion

		#region IParamBlock Members

		/// <summary>
		/// The execution port counts as the in port unless its member is an event.
		/// </summary>
		public IConnectionPort DefaultExecutionInPort
		{
			get
			{
				return (mExecutionPort?.MemberInfo is EventInfo == false) ? mExecutionPort : null;
			}
		}
		
		public virtual bool PreferDirectDataAssignment
		{
			get { return false; }
		}
		
		public IConnectionPort DefaultExecutionOutPort
		{
			get
			{
				// Only an event-based execution port counts as the out port.
				return (mExecutionPort?.MemberInfo is EventInfo) ? mExecutionPort : null;
			}
		}
		
		public virtual bool Collapsed
		{
			get { return mCollapsed; }
		}
		
		public virtual bool WillExecute
		{
			get { return true; }
		}
		
		public void StartRenaming()
		{
			mTitle.StartEditing();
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
		
		public IEnumerable<IAutomationLink> ConnectedLinks
		{
			get { return Links.OfType<IAutomationLink>(); }
		}
		
		public IEnumerable<IAutomationLink> IncomingLinks
		{
			get { return SourceLinks.OfType<IAutomationLink>(); }
		}
		
		public IEnumerable<IAutomationLink> OutgoingLinks
		{
			get { return DestinationLinks.OfType<IAutomationLink>(); }
		}

        public IServiceProvider ServiceProvider => mServiceProvider;

        /// <summary>
        /// Returns the paramhost for this param block.
        /// </summary>
		public IParamHost ParamHost
		{
			// The cast throws if the host is not an IParamHost. InitializeBlock enforces that only
			// when the host is resolved by id.
			get { return (IParamHost)ConnectableHost; }
		}

		/// <summary>
		/// Returns whether or not input params are usable on this
		/// particular fitting.  Subclasses override to change.
		/// </summary>
		public virtual bool UseInputParams
		{
			get { return true; }
		}
		
		/// <summary>
		/// Ignored until a host is set. The base class's highlight field is stored and the style
		/// reapplied.
		/// </summary>
		public void SetHighlight(HighlightType highlightType)
		{
			if (ConnectableHost == null)
			{
				return;
			}
			
			mHighlightType = highlightType;
			UpdateStyle();
		}

		public virtual void Unhighlight()
		{
			SetHighlight(HighlightType.None);
		}

		/// <summary>
		/// Ports follow mFittingList order.
		/// </summary>
		public IEnumerable<IConnectionPort> GetPorts()
		{
            var ports = new List<IConnectionPort>();
			
			foreach (ParamFitting fitting in mFittingList)
			{
				ports.Add(fitting.Port);
			}
			
			return ports;
		}

		public IEnumerable<IParamFitting> GetFittings()
		{
			return mFittingList.Cast<IParamFitting>();
		}
		
        /// <summary>
        /// Unlike AddParam, this adds with no transaction and no change notifications.
        /// </summary>
        public void AddParameter(string paramName, Type paramType)
        {
            ParamHost.AddParameter(paramName, paramType, UseInputParams, !UseInputParams);
            
			Layout();
        }
		
		/// <summary>
		/// Goes straight to Removing, so CanRemoveChildren's confirmation and the "Result" guard
		/// are skipped. The cast throws if the fitting is not a GoObject.
		/// </summary>
		public void RemoveFitting(IParamFitting fitting)
		{
			if (fitting == null)
			{
				throw new ArgumentNullException("fitting");
			}
			
			Removing(new Northwoods.Go.GoObject[] { (Northwoods.Go.GoObject)fitting });
		}
		
		#endregion
        
		#region Public virtual properties
		/// <summary>
		/// Read from the theme, so it is valid only after InitializeBlock.
		/// </summary>
		protected int Spacing => mAutomationThemeService.ParameterSpacing;

		/// <summary>
		/// Indicates whether a param block is allowed to be empty, through
		///  a remove operation.
		/// </summary>
		protected virtual bool AllowEmptyChildBlocks => true;
		#endregion

		/// <summary>
		/// Writes the id, position, part id and collapsed flag. Convert.ToInt32 rounds the float
		/// position to the nearest integer with ties to even, so 10.5 becomes 10 and 11.5 becomes
		/// 12.
		/// </summary>
		public virtual XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
		{
			XmlElement master = document.CreateElement(name);
			
			master.AppendChild(ConnectionBlock.CreateSimpleElement(document, CONNECTABLE_UNIQUE_ID, ConnectableUniqueId));
			master.AppendChild(ConnectionBlock.CreateSimpleElement(document, LEFT, Convert.ToInt32(Position.X)));
			master.AppendChild(ConnectionBlock.CreateSimpleElement(document, TOP, Convert.ToInt32(Position.Y)));
            master.AppendChild(ConnectionBlock.CreateSimpleElement(document, PART_ID, PartID));
			master.AppendChild(ConnectionBlock.CreateSimpleElement(document, COLLAPSED, mCollapsed));

			return master;
		}

		/// <summary>
		/// Each element is optional and read from its "Value" attribute. A missing element keeps
		/// the current value. The collapsed flag is only stored here and is applied later by
		/// InitializeBlock. The id is what InitializeBlock uses when no host is passed.
		/// </summary>
		public virtual void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
		{
			XPathNavigator workNav = SerializationHelper.SelectSingleNavigator(navigator, CONNECTABLE_UNIQUE_ID);

			if (workNav != null)
			{
				var value = SerializationHelper.GetAttributeValue(workNav, "Value", null);

				if (value != null)
				{
					mUniqueId = new ComponentIdentity(value);
				}
			}

            workNav = SerializationHelper.SelectSingleNavigator(navigator, PART_ID);

            if (workNav != null)
            {
                var value = SerializationHelper.GetAttributeValue(workNav, "Value", null);

                if (value != null)
                {
                    PartID = Convert.ToInt32(value);
                }
            }

            workNav = SerializationHelper.SelectSingleNavigator(navigator, TOP);

			if (workNav != null)
			{
				var value = SerializationHelper.GetAttributeValue(workNav, "Value", null);

				if (value != null)
				{
                    Top = Convert.ToInt32(value);
				}
			}

			workNav = SerializationHelper.SelectSingleNavigator(navigator, LEFT);

			if (workNav != null)
			{
				var value = SerializationHelper.GetAttributeValue(workNav, "Value", null);

				if (value != null)
				{
                    Left = Convert.ToInt32(value);
				}
			}

			workNav = SerializationHelper.SelectSingleNavigator(navigator, COLLAPSED);

			if (workNav != null)
			{
				var value = SerializationHelper.GetAttributeValue(workNav, "Value", null);

				if (value != null)
				{
                    mCollapsed = Convert.ToBoolean(value);
				}
			}
		}

		/// <summary>
		/// Detaches handlers, disposes the fittings and sets the collections to null. UpdateStyle
		/// checks for the null map.
		/// </summary>
		public override void Dispose()
		{
			if (mCollapseHandle != null)
			{
				mCollapseHandle.Collapsed -= mCollapseHandle_Collapsed;
				mCollapseHandle.Expanded -= mCollapseHandle_Expanded;
				mCollapseHandle = null;
			}

			if (mFittingFromParamInfo != null)
			{
				foreach (ParamFitting fitting in mFittingFromParamInfo.Values)
				{
					fitting.Dispose();
				}

				mFittingFromParamInfo = null;
			}

			mFittingFromParamName = null;
			mFittingList = null;

			AddParamButton.Action -= mAddParamButton_Action;

            Title.EditStarting -= Title_EditStarting;
			Title.EditComplete -= Title_EditComplete;
			Title.TextChanging -= Title_TextChanging;
			Title.TextChanged -= Title_TextChanged;

            mAutomationDesigner = null;
			
		}
		
        #region IStyleable Members
        
        /// <summary>
        /// Applies theme colours, border and corners to the block, then styles each fitting that
        /// implements IStyleable, and finally the collapse handle.
        /// </summary>
        public virtual void UpdateStyle()
        {
            UpdateBaseStyle(mAutomationThemeService);
            BorderColor = mAutomationThemeService.GeneralBorderColor;
            BorderWidth = mAutomationThemeService.GeneralBorderWidth;
            BackColor = mAutomationThemeService.GeneralBackgroundColor;

            TopLeftCorner = mAutomationThemeService.RoundCorners;
            TopRightCorner = mAutomationThemeService.RoundCorners;
            BottomRightCorner = mAutomationThemeService.RoundCorners;
            BottomLeftCorner = mAutomationThemeService.RoundCorners;

            mTitle.TextColor = mAutomationThemeService.GeneralTextColor;
            
            mParamsRect.BrushColor = mAutomationThemeService.GeneralBackgroundColor;
            mParamsRect.PenColor = mParamsRect.BrushColor;

			if (mFittingFromParamInfo != null)
			{
				foreach (object fitting in mFittingFromParamInfo.Values)
				{
					IStyleable param = fitting as IStyleable;
					
					if (param != null)
                    {
						param.UpdateStyle();
                    }
                }
            }
            
            if (mCollapseHandle != null)
                mCollapseHandle.UpdateStyle(mAutomationThemeService);
        }
        
        #endregion
        #region Public methods
        /// <summary>
        /// Returns the first fitting in display order whose Name or alias equals the name, or null
        /// when none matches.
        /// </summary>
        public virtual IConnectionPort GetDataPort(string propertyName, bool inPort)
        {
			if(propertyName == null)
				throw new ArgumentNullException("propertyName");
			
			foreach(ParamFitting fitting in mFittingList)
			{
				if(fitting.ParamInfo.Name == propertyName)
					return fitting.Port;
				
				var info = fitting.ParamInfo as DynamicParameterInfo;

				if(info != null && info.AliasName == propertyName)
					return fitting.Port;
			}
			return null;
        }
        
		public IConnectionPort GetDataPortAsConnectionPort(string propertyName, bool input)
		{
			return GetDataPort(propertyName, input);
		}

        /// <summary>
        /// Hashtable enumeration order is unspecified, so this first input parameter is not
        /// necessarily the first one displayed.
        /// </summary>
        public IConnectionPort GetDefaultInDataPort()
        {
            var fittings = mFittingFromParamInfo.Values.Cast<ParamFitting>();

            return fittings.FirstOrDefault(f => f.ParamInfo.IsIn)?.Port;
        }

        /// <summary>
        /// Same ordering caveat as GetDefaultInDataPort, applied to output parameters.
        /// </summary>
        public IConnectionPort GetDefaultOutDataPort()
        {
            var fittings = mFittingFromParamInfo.Values.Cast<ParamFitting>();

            return fittings.FirstOrDefault(f => f.ParamInfo.IsOut)?.Port;
        }

		#endregion
		#region IContextMenuProvider

		/// <summary>
		/// Adds "Run to here" while debugging if the block has links, and always adds "Find
		/// usages". When the view is editable and not debugging, it adds a Disconnect submenu with
		/// input and output entries, each enabled only if matching non-execution links exist. The
		/// submenu is omitted when both are disabled.
		/// </summary>
		public GoContextMenuStrip GetMenu(AutomationDesignerControl view)
		{
			GoContextMenuStrip menu = new GoContextMenuStrip(view);

			if (view.IsDebuggerActive())
			{
				if(this.Links.Count > 0)
				{
					menu.Add(new ToolStripMenuItem("Run to here", null, RunToHere_Click) { Enabled = true });
					menu.Add(new GoToolStripSeparator());
				}
			}
			
			menu.Add("&Find usages", FindUsages);

			if (!view.IsDebuggerActive() && !view.IsReadOnly)
			{
			    var inputDataLink = new GoToolStripMenuItem("Input Data Links", OnDisconnect_InputDataLinks_Click);
				var outputDataLink = new GoToolStripMenuItem("Output Data Links", OnDisconnect_OutputDataLinks_Click);

				inputDataLink.Enabled = SourceLinks.OfType<AutomationLink>().Any(i => i.ExecutionLink == false);
				outputDataLink.Enabled = DestinationLinks.OfType<AutomationLink>().Any(i => i.ExecutionLink == false);

				if (!inputDataLink.Enabled && !outputDataLink.Enabled)
				    return menu;

				// Hides the image margin on the input item's dropdown.
				if(inputDataLink.DropDown is ToolStripDropDownMenu dropDown)
				    dropDown.ShowImageMargin = false;

                var disconnectItem = new ToolStripMenuItem("&Disconnect");

                menu.AddSeparator();
                menu.AddGroupItem(disconnectItem);

                disconnectItem.DropDownItems.Add(inputDataLink);
                disconnectItem.DropDownItems.Add(outputDataLink);
            }

            return menu;
		}

		private void OnDisconnect_OutputDataLinks_Click(object sender, EventArgs e)
		{
			// Hands every outgoing AutomationLink to the designer under the named undo step.
			mAutomationDesigner.RemoveDataLinks(DestinationLinks.OfType<AutomationLink>(), "remove output data links");
		}

		private void OnDisconnect_InputDataLinks_Click(object sender, EventArgs e)
		{
			// Hands every incoming AutomationLink to the designer under the named undo step.
			mAutomationDesigner.RemoveDataLinks(SourceLinks.OfType<AutomationLink>(), "remove input data links");
		}

		/// <summary>
		/// Walks from the host up through its parents and compares ParentMemberName ordinally. For
		/// example, a host whose parent has ParentMemberName "p1" matches "p1". A null host or a
		/// blank name never matches.
		/// </summary>
		private bool IsAssociatedWithParameter(IConnectableHost host, string parentMemberName)
		{
			if (host == null || string.IsNullOrWhiteSpace(parentMemberName))
			{
				return false;
			}

			for (var current = host; current != null; current = current.ParentConnectableHost)
			{
				if (string.Equals(current.ParentMemberName, parentMemberName, StringComparison.Ordinal))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Explicit IObjectPosition members forward to the block's Go geometry.
		/// </summary>
		float IObjectPosition.Left
		{
			get
			{
				return Left;
			}
			set
			{
				Left = value;
			}
		}

		float IObjectPosition.Top
		{
			get
			{
				return Top;
			}
			set
			{
				Top = value;
			}
		}

		float IObjectPosition.Right
		{
			get
			{
				return Right;
			}
			set
			{
				Right = value;
			}
		}

		float IObjectPosition.Bottom
		{
			get
			{
				return Bottom;
			}
			set
			{
				Bottom = value;
			}
		}

		float IObjectPosition.Width
		{
			get
			{
				return Width;
			}
			set
			{
				Width = value;
			}
		}

		float IObjectPosition.Height
		{
			get
			{
				return Height;
			}
			set
			{
				Height = value;
			}
		}

		#endregion
	}
}
