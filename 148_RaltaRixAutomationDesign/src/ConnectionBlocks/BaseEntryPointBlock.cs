/*
 * Shared behaviour for entry and exit point blocks. Their parameter data comes from an EntryPoint
 * that is fetched from the connectable host and cached, and parameter aliases, the parameter list
 * and the find-usages id are all read from it. Adding a parameter runs inside one designer
 * transaction: every entry/exit block in the document and its host get a changing notification
 * first, then the parameter host is changed, then all of them get a changed notification, so they
 * are recorded together. In Property automations, InitializeBlock locks the block down; pasting is
 * refused for Property automations and for Method automations that already have exit points.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Northwoods.Go;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Design.Services;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>Base class for <see cref="EntryPointBlock"/> and <see cref="ExitPointBlock"/>.</summary>
	[RecreateOnUndo(true)]
	public abstract class BaseEntryPointBlock : BaseParamBlock, IEntryExitPointBlock, IObjectPosition, IContextMenuValidator, IValidatePaste
	{
		/// <summary>Gets a value indicating whether to delete its siblings when this one gets removed from the document.</summary>
		/// <value><c>true</c> if its siblings should be removed; otherwise, <c>false</c>.</value>
		public abstract bool DeleteSiblingsOnRemove { get; }

		#region Protected Datamemebers...

		/// <summary>Cached 'EntryPoint' instance.</summary>
		protected EntryPoint mEntryPoint;

		#endregion

		#region Protected Members

		/// <summary>
		/// Gets the entry exit blocks.
		/// </summary>
		/// <returns>an ordered collection of blocks.</returns>
		protected ICollection<BaseEntryPointBlock> GetEntryExitBlocks()
		{
			// Covers the whole document, including this block, and takes entry and exit blocks
			// alike in the order the document enumerates them; a document with none gives an empty
			// list.
			List<BaseEntryPointBlock> members = new List<BaseEntryPointBlock>();
			foreach (GoObject go in this.Document)
			{
				BaseEntryPointBlock block = go as BaseEntryPointBlock;
				if (block != null) members.Add(block);
			}
			return members;
		}

		#endregion

		#region BaseParamBlock Members..
		/// <summary>Returns the <see cref="EntryPoint"/> property.</summary>
		/// <value>The <see cref="EntryPoint"/> associated with this block.</value>
		public EntryPoint EntryPoint
		{
			get
			{
				// Only a non-null result is cached, so a lookup that found nothing is tried again
				// on the next call.
				if (mEntryPoint != null) return mEntryPoint;

                  // With no host yet there is nothing to ask, so null is returned and nothing is
                  // cached.
                  if ((this.ConnectableHost == null))
					return null;

				// The as-cast yields null when the host's instance is not an EntryPoint, and that
				// null is not cached either.
				mEntryPoint = this.ConnectableHost.GetInstance(null) as EntryPoint;

				return mEntryPoint;
			}
		}

		/// <summary>Returns the <see cref="EntryPoint"/> property's <see cref="EntryPoint.MethodName"/> property.</summary>
		/// <value>The <see cref="EntryPoint"/>'s method name associated with this block.</value>
		public override string FullName { get { return EntryPoint.MethodName; } }

		/// <summary>Gets a value indicating whether empty child blocks are allowed.</summary>
		/// <value>Always <c>false</c>.</value>
		protected override bool AllowEmptyChildBlocks { get { return false; } }

        /// <summary>
        /// Adds a parameter with the next default parameter name and a <see cref="string"/> type when adding a parameter using the UI.
        /// </summary>
        protected override void OnAddParam()
        {
            var name = GetNextParamName();

            AddParam(name, typeof(string)); 
        }

		/// <summary>Gets the param alias names.</summary>
		/// <returns>a list of <see cref="string"/>s; never <c>null</c>.</returns>
		protected override List<string> GetParamAliasNames()
		{
			List<string> parms = new List<string>();
			// Aliases come out in the same order as the method's parameters.
			foreach (DynamicParameterInfo p in this.EntryPoint.GetMethodInfo().GetParameters())
				parms.Add(p.AliasName);
			return parms;
		}

		/// <summary>Gets a collection of all the parameters contained by this instance.</summary>
		/// <returns>An <see cref="T:RaltaRix.DynamicMembers.DynamicParameterInfo">DynamicParameterInfo</see>[] array.</returns>
		protected override DynamicParameterInfo[] GetAllParameters() { return EntryPoint.GetParameters(); }

		/// <summary>Gets custom id used by <see cref="IParamBlock.FindParamUsages(HostDocument, ComponentIdentity, string)"/>
		/// to search for usages of this param.</summary>
		/// <returns>The <see cref="ComponentIdentity"/> of the owner.</returns>
		protected override ComponentIdentity GetFindUsagesId()
		{
			return EntryPoint.UniqueId;
		}

		/// <summary>
		/// Determines whether [is valid param name] [the specified param name].
		/// </summary>
		/// <param name="paramName">Name of the param.</param>
		/// <returns>
		///   <c>true</c> if [is valid param name] [the specified param name]; otherwise, <c>false</c>.
		/// </returns>
		protected override bool IsValidParamName(string paramName)
		{
			// if not valid in base, then not valid
			if (!base.IsValidParamName(paramName)) return false;

			// Reserved names are compared without regard to case, so a name that differs from a
			// reserved one only in letter case is rejected as well.
			if (mReservedParamNames.Any(name => name.Equals(paramName, StringComparison.OrdinalIgnoreCase))) return false;

			return true;
		}

		#endregion

		#region IEntryExitPointBlock Members

		/// <summary>Gets the parameter host of the associated <see cref="EntryPoint"/>.</summary>
		public IParamHost EntryPointParams { get { return this.EntryPoint; } }

        #endregion IEntryExitPointBlock Members

        /// <summary>
        /// Adds a parameter. Overridden because when the params get rebuild, all the entry/exit blocks must be told
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="paramType">Type of the param.</param>
        /// <returns>
        /// the associated <see cref="IParamFitting" />.
        /// </returns>
        public override IParamFitting AddParam(string paramName, Type paramType)
        {
            // Both services are resolved before the transaction starts, so a missing service
            // throws before anything has changed.
            var cc = Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (cc == null) throw new ServiceNotAvailableException(typeof(IComponentChangeService));

            var host = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null) throw new ServiceNotAvailableException(typeof(IDesignerHost));

            using (DesignerTransaction trans = host.CreateTransaction("Add parameter"))
            {
                try
                {
                    // notify change services that we are changing this block prior to modifying it so it can accept changes
                    // call on each connectable block in document
                    var prop = TypeDescriptor.GetProperties(this.ConnectableHost)["Controls"];

                    // The list includes this block itself, so this block and its host are notified
                    // inside the loop too.
                    var entryBlocks = GetEntryExitBlocks();

                    // call them first
                    foreach (var block in entryBlocks)
                    {
                        // For each block the order is host, then block, then its link change
                        // events, all before the parameter is added.
                        cc.OnComponentChanging(block.ConnectableHost, null);
                        cc.OnComponentChanging(block, null);
	                    ConnectionBlock.SendLinkChangedEvents(block, cc);
                    }

                    // This block's host is announced once more, directly, after the loop.
                    cc.OnComponentChanging(ConnectableHost, null);

                    // The two flags are always opposite, so UseInputParams alone decides whether
                    // the new parameter is an input or an output.
                    ParamHost.AddParameter(paramName, paramType, UseInputParams, !UseInputParams);

                    // The layout is redone while still inside the transaction, so the new fitting
                    // exists before the changed notifications go out.
                    Layout();

                    // tell them after
                    foreach (var block in entryBlocks)
                    {
                        // These calls mirror the changing calls above, block by block, except that
                        // link events are only sent beforehand.
                        cc.OnComponentChanged(block.ConnectableHost, null, null, null);
                        cc.OnComponentChanged(block, null, null, null);
                    }

                    cc.OnComponentChanged(ConnectableHost, prop, null, null);

                    // The commit is reached only after every notification has succeeded.
                    trans.Commit();
                }
                catch
                {
                    // Any failure cancels the whole transaction and rethrows the original
                    // exception to the caller.
                    trans.Cancel();
                    throw;
                }
            }

            // The fitting is looked up by name after the transaction has closed, so it reflects
            // the committed state.
            return GetFittingByParamName(paramName);
        }

        #region IContextMenuValidator Members

        bool IContextMenuValidator.CanCopy { get { return true; } }

        /// <summary>
        /// Cut and delete follow mCanDelete, which is false in Property automations, while copy
        /// stays allowed.
        /// </summary>
        bool IContextMenuValidator.CanCut { get { return mCanDelete; } }

        bool IContextMenuValidator.CanDelete { get { return mCanDelete; } }

        #endregion

        public bool CanPaste(IDesignerHost designerHost)
        {
            if (designerHost == null) throw new ArgumentNullException("designerHost");
            
            var service = designerHost.GetService<IAutomationDesigner>(true);

            // For example, a Method automation with one exit point is refused and a message is
            // shown, while a Method automation with no exit points, or any other type, is allowed.
            if (service.AssetAutomationType == AssetAutomationType.Property ||
                (service.AssetAutomationType == AssetAutomationType.Method && service.GetExitPoints().Count > 0))
            {
                MessageBox.Show(
                    $"It is invalid to paste an Entry Point or Exit Point into a {service.AssetAutomationType} automation. This operation is canceled.");
                return false;
            }

            return true;
        }

		[MemberVisibility(MemberVisibilityLevel.Simple)]
		public bool CheckBeforeAddToContainer()
		{
			// There is no check here; adding to a container is always allowed.
			return true;
		}

        public override void InitializeBlock(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            base.InitializeBlock(connectableHost, serviceProvider, initialCreate);

		    // The automation type is read only after base initialization has finished.
		    var service = serviceProvider.GetService<IAutomationDesigner>(true);
		    if (service.AssetAutomationType == AssetAutomationType.Property)
		    {
                // In a Property automation the block cannot gain parameters, its title cannot be
                // edited, and it cannot be cut or deleted.
                mAddParamButton.ActionEnabled = false;
                mTitle.Editable = false;
                mCanDelete = false;
		    }
        }

        public override bool CanCopy()
        {
            return true;
        }

        /// <summary>
        /// Starts true; InitializeBlock is the only place that clears it.
        /// </summary>
        private bool mCanDelete = true;

        /// <summary>
        /// These explicit interface members forward straight to the base block's geometry, so
        /// reading or setting them moves or resizes the block itself.
        /// </summary>
        float IObjectPosition.Left { get => base.Left; set => base.Left = value; }
        float IObjectPosition.Top { get => base.Top; set => base.Top = value; }
        float IObjectPosition.Right { get => base.Right; set => base.Right = value; }
        float IObjectPosition.Bottom { get => base.Bottom; set => base.Bottom = value; }
        float IObjectPosition.Width { get => base.Width; set => base.Width = value; }
        float IObjectPosition.Height { get => base.Height; set => base.Height = value; }

    }
}
