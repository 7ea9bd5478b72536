/*
 * Draws a decision diamond for a CompareToStaticValue host, with an operator label in its upper
 * half and an editable value label in its lower half. Initialize binds the host, subscribes to the
 * shared connection service, builds the value label, and creates ports by reflection from the
 * host's FirstValue, DoWork, SolvedTrue and SolvedFalse members. When a link reaches FirstValue,
 * the host's operand type follows the linked property's type, and OperandTypeChanged passes that
 * type on to the label. The label is editable only while the data port has links. Edits flow back
 * into SecondValue, notify the component change service and trigger a relayout. Initialize must
 * run before layout or any handler, and OnRemove detaches the handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using Northwoods.Go;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Controls;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls.ComparisonOperators;
using RaltaRix.Serialization;

namespace RaltaRix.Controls.Design.ConnectionBlocks
{
	/// <summary>
	/// Summary description for ComparisonBlock.
	/// </summary>
	public class ComparisonBlock : DecisionBlock, IComparisonBlock, ICustomSerialization
	{
		#region Data Members
		private CompareToStaticValue mCompareHost;
		private EditableLabel mEditLabel;
		private IConnectionService mConnectionService;
		private GoText mOperatorLabel;
        #endregion Data Members

        #region Constructors and Destructor

        public ComparisonBlock()
		{
			// Takes the inherited title object out of the node so that the operator label occupies
			// its place.
			Remove(mTitle);
			mOperatorLabel = new GoText();
			mOperatorLabel.Selectable = false;
			mOperatorLabel.Selectable = false;
			mOperatorLabel.DragsNode = true;
			mOperatorLabel.Editable = false;
			mOperatorLabel.Reshapable = false;
			mOperatorLabel.Resizable = true;
			mOperatorLabel.AutoResizes = true;
			// Placeholder text only: Initialize replaces it with the host's BlockText.
			mOperatorLabel.Text = ">=";
			mOperatorLabel.Font = new Font("Arial", 16, FontStyle.Bold);

			Add(mOperatorLabel);
		}
        #endregion Constructors and Destructor
        #region IConnectionBlock interface
        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
		{
			// The host must be a CompareToStaticValue; otherwise the as-cast yields null and the
			// first use of mCompareHost below throws NullReferenceException.
			mCompareHost = InitHost(connectableHost, serviceProvider,typeof(CompareToStaticValue), initialCreate) as CompareToStaticValue;

			mConnectionService = serviceProvider.GetService(typeof(IConnectionService)) as IConnectionService;

			if (mConnectionService == null)
				throw new ServiceNotAvailableException(typeof(IConnectionService));

			// The connection service raises these events for every port, so the handlers filter on
			// this block's host.
			mConnectionService.PortConnected += new PortConnectionEventHandler(mConnectionService_PortConnected);
			mConnectionService.PortDisconnected += new PortDisconnectionEventHandler(mConnectionService_PortDisconnected);

			TitleText = mCompareHost.BlockText;

			// The label edits the host's SecondValue, typed by the host's current OperandType.
			mEditLabel = new EditableLabel(mCompareHost.OperandType, mCompareHost.SecondValue, "SecondValue", null, serviceProvider);
			mEditLabel.Selectable = false;
			mEditLabel.DragsNode = true;
			mEditLabel.Editable = false;
			mEditLabel.Wrapping = false;
			mEditLabel.Reshapable = false;
			mEditLabel.Multiline = false;
			mEditLabel.Resizable = true;
			// Editing starts disabled; UpdateAllowEdit enables it once the data port has a link.
			mEditLabel.AllowEdit = false;
			mEditLabel.TransparentBackground = true;
			mEditLabel.AutoResizes = false;

			// A missing second value shows a placeholder text instead of an empty label.
			if (mCompareHost.SecondValue == null)
				mEditLabel.Text = "(Not Set)";

			mEditLabel.ValueChanged += new EventHandler(mEditLabel_ValueChanged);

			Add(mEditLabel);

			mOperatorLabel.Text = mCompareHost.BlockText;

			mCompareHost.OperandTypeChanged += new EventHandler(mCompareHost_OperandTypeChanged);
			
			// These names must match the host's public members exactly; a misspelled name makes
			// the reflection lookup return null.
			System.Reflection.PropertyInfo firstValueProp = mCompareHost.GetType().GetProperty("FirstValue");
			System.Reflection.MethodInfo doWorkMethod = mCompareHost.GetType().GetMethod("DoWork");
			System.Reflection.EventInfo solveTrue = mCompareHost.GetType().GetEvent("SolvedTrue");
			System.Reflection.EventInfo solveFalse = mCompareHost.GetType().GetEvent("SolvedFalse");
			
			CreatePorts(doWorkMethod, firstValueProp, solveTrue, solveFalse);
			// Runs after the labels exist, because LayoutObjects positions both of them.
			LayoutObjects();
		}

		public override void OnRemove()
		{
			mConnectionService.PortConnected -= new PortConnectionEventHandler(mConnectionService_PortConnected);
			mConnectionService.PortDisconnected -= new PortDisconnectionEventHandler(mConnectionService_PortDisconnected);
			base.OnRemove();
		}

		protected override void LayoutObjects()
		{
			base.LayoutObjects ();
			// Keeps the editor inside the gap between the data port and the true port, minus a 6
			// px margin; for example, data port right 20 and true port left 100 give 74.
			mEditLabel.MaximumEditorWidth =  mTruePort.Left - mDataPort.Right - 6;
			mEditLabel.Center = mDiamond.Center;
			// Centers the label horizontally, then drops its top edge to the diamond's middle so
			// the value fills the lower half.
			mEditLabel.Top = mDiamond.Center.Y;

			mOperatorLabel.Center = mDiamond.Center;
			// Places the operator above the value, overlapping it by 4 px.
			mOperatorLabel.Bottom = mEditLabel.Top + 4;
		}
        #endregion IConnectionBlock interface
        #region event handlers
        protected void UpdateAllowEdit()
		{
			// Called after a connect, after a disconnect and after link deserialization, so the
			// edit state always reflects the current link count.
			mEditLabel.AllowEdit = mDataPort.LinksCount > 0;
		}
		
		private void mConnectionService_PortConnected(object sender, PortConnectionEventArgs e)
		{
			if (e.Port.ConnectableHost == mCompareHost && e.Port.MemberInfo.Name == "FirstValue")
			{
				// Assumes the other port's member is a property; any other member kind makes this
				// cast throw InvalidCastException.
				mCompareHost.OperandType = ((System.Reflection.PropertyInfo) e.OtherPort.MemberInfo).PropertyType;
				UpdateAllowEdit();
			}
		}

		private void mConnectionService_PortDisconnected(object sender, PortDisconnectionEventArgs e)
		{
			if (e.Port.ConnectableHost == mCompareHost && e.Port.MemberInfo.Name == "FirstValue")
				UpdateAllowEdit();
		}
		#endregion event handlers
		public IConnectionPort TruePort
		{
			get { return mTruePort; }
		}

		public IConnectionPort FalsePort
		{
			get { return mFalsePort; }
		}

		public void GetStaticValueInfo(out bool edited, out Type typeToEdit, out object value)
		{
			// Reports edited whenever an edit type has been set, whatever the value is.
			edited = mEditLabel.TypeToEdit != null;
			typeToEdit = mEditLabel.TypeToEdit;
			value = mEditLabel.EditValue;
		}

		public void SetCompareValue(object compareValue)
		{
			// Sets the display text and the edit value together so the label and the host stay
			// consistent before the change is processed.
			string valueAsString = EditableFittingBlock.ConvertToDefaultValueString(compareValue, mEditLabel.TypeToEdit, DataPort.MemberInfo as System.Reflection.PropertyInfo, ConnectableHost);
			mEditLabel.Text = valueAsString;
			mEditLabel.EditValue = compareValue;
			ProcessCompareValueChange();
		}

		void mEditLabel_ValueChanged(object sender, EventArgs e)
		{
			ProcessCompareValueChange();
		}

		private void mCompareHost_OperandTypeChanged(object sender, EventArgs e)
		{
			mEditLabel.TypeToEdit = mCompareHost.OperandType;
		}

		private void ProcessCompareValueChange()
		{
			// Pushes the label's value into the host first, so the change notification and the
			// relayout see the new value.
			mCompareHost.SecondValue = mEditLabel.EditValue;

			// notify
			mComponentChangeService.OnComponentChanged(mCompareHost, null, null, null);
			
			LayoutObjects();
		}
        #region IPostLinkDeserializationHook interface

        /// <summary>
        /// Implements IPostLinkDeserializationHook::OnLinksDeserialized.  Here we'll check if we
        /// are linked to DataPort and allow editing only if we are.
        /// </summary>
        public void OnLinksDeserialized()
        {
            UpdateAllowEdit();
        }

        #endregion
	}
}
