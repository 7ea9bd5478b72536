/*
 * Exposes a Windows Forms form hosted inside an MdiClient as an IVirtualMdiChild. Each operation
 * resolves the ObjectUri's Id to the form through the broker. Window-state, position and size
 * operations act directly on that form. GetFormAbove, GetFormBelow and GetActiveForm look through
 * the MDI parent or client area and return broker ids wrapped in new ObjectUri values, or a
 * default ObjectUri when no form qualifies. After SubscribeToEvents has hooked the form, its
 * activation, closing and deactivation are reported by name through ThrowEvent.
 */
namespace RaltaRix.Translators.DotNet.WindowsForms 
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Torrovio.Remoting;
	using Torrovio.Interop;
	using RaltaRix.Virtual.Interfaces;
	using RaltaRix.Translators.DotNet.Virtual;

	public class MdiChildTranslator : BaseControlTranslator, IVirtualMdiChild
	{
        #region operations
      
        public MdiChildTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {}

        public override String VirtualInterfaceTypeName(object o)
        {
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualMdiChild,RaltaRix.Virtual.Interfaces";
			
			return String.Empty;
		}

		public override String TargetTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMdiChild, RaltaRix.Adapters.Virtual";			

			return String.Empty;
		}

		/// <summary>
		/// A form qualifies only when its Parent is an MdiClient. Top-level forms, whose Parent is
		/// null, are rejected.
		/// </summary>
		public override Boolean Supports(Object o)
		{
			if (o == null)
				return false;

			if (o is Form)
			{
				Form form = o as Form;

				if (form.Parent != null && form.Parent is MdiClient) 
					return true;
			}

			return false;
		}

        #endregion

        #region events

        /// <summary>
        /// Declared to satisfy the contract. The handlers below report these events by name through
        /// ThrowEvent and do not raise these fields.
        /// </summary>
        public event VirtualEventDelegate Activated;
        
        public event VirtualEventDelegate Closing;

        public event VirtualEventDelegate Deactivated;

        #endregion
        #region methods
        
        public Boolean IsMinimized(ref ObjectUri o)
        {
            // Both state queries use GetWindowState, which compares the form's current WindowState
            // with the requested value.
            return GetWindowState(ref o, FormWindowState.Minimized);
        }

        public Boolean IsMaximized(ref ObjectUri o)
        {
            return GetWindowState(ref o, FormWindowState.Maximized);
        }

        public void Close(ref ObjectUri o)
        {
            // Form.Close raises FormClosing, so a subscribed form also reports Closing through
            // OnFormClosing. A FormClosing handler that sets Cancel keeps the form open.
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null) throw new ArgumentNullException("o");

            if (target != null)
                target.Close();
        }

        public void Maximize(ref ObjectUri o)
        {
            // Maximize, Minimize and Restore all go through SetWindowState, which assigns
            // WindowState on the resolved form.
            SetWindowState(ref o, FormWindowState.Maximized);
        }

        public void Minimize(ref ObjectUri o)
        {
            SetWindowState(ref o, FormWindowState.Minimized);
        }

        private Boolean GetWindowState(ref ObjectUri o, FormWindowState windowState)
        {
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            return target != null && target.WindowState == windowState;
        }

        private void SetWindowState(ref ObjectUri o, FormWindowState windowState)
        {
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            if (target != null)
                target.WindowState = windowState;
        }
        public void Restore(ref ObjectUri o)
        {
            SetWindowState(ref o, FormWindowState.Normal);
        }

        public void Move(ref ObjectUri o, Int32 x, Int32 y)
        {
            // Positions the form through SetDesktopLocation rather than by assigning Location.
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            if (target != null)
                target.SetDesktopLocation(x, y);
        }

        public void Resize(ref ObjectUri o, Int32 width, Int32 height)
        {
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            if (target != null)
                target.Size = new Size(width, height);
        }

        public void MoveAndResize(ref ObjectUri o, Int32 x, Int32 y, Int32 width, Int32 height)
        {
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            // Sets location and size in a single SetDesktopBounds call instead of Move followed by
            // Resize.
            target.SetDesktopBounds(x, y, width, height);
        }

        // the MdiClient holds the children in z-order, the topmost first
        public ObjectUri GetFormAbove(ref ObjectUri o)
        {
            return GetMdiSibling(ref o, -1);
        }

        public ObjectUri GetFormBelow(ref ObjectUri o)
        {
            return GetMdiSibling(ref o, 1);
        }

        /// <summary>
        /// Steps through the client's child controls from the target's position, in the direction
        /// given by step, and returns the first visible Form. Hidden forms and controls that are
        /// not forms are skipped. Reaching either end without a match returns default(ObjectUri).
        /// </summary>
        private ObjectUri GetMdiSibling(ref ObjectUri o, int step)
        {
            ObjectUri result = default(ObjectUri);
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            // A form with no MdiParent or no Parent is rejected, because its siblings cannot be
            // located.
            if (target.MdiParent == null || target.Parent == null)
                throw new ApplicationException("not an MdiChild window");

            Control.ControlCollection children = target.Parent.Controls;
            // The walk starts one step away from the target. For example, with the target at index
            // 2, step -1 checks 1 and then 0, while step 1 checks 3 and upward until Count.
            for (int i = children.GetChildIndex(target) + step; i >= 0 && i < children.Count; i += step)
            {
                Form sibling = children[i] as Form;
                if (sibling != null && sibling.Visible)
                    return new ObjectUri(Broker.GetObjectId(sibling));
            }
            return result;
        }

        /// <summary>
        /// Any MDI child can be asked. The answer comes from the shared MdiParent's ActiveMdiChild,
        /// so it may be another form or the target itself, and it is default(ObjectUri) when no
        /// child is active.
        /// </summary>
        public ObjectUri GetActiveForm(ref ObjectUri o)
        {
            ObjectUri result = default(ObjectUri);
            Form target = Broker.GetObjectFromId(o.Id) as Form;
            if (target == null)
                throw new ArgumentNullException("o");

            if (target.MdiParent == null)
                throw new ApplicationException("not an MdiChild window");

            Form activeMdiChild = target.MdiParent.ActiveMdiChild;
            if (activeMdiChild != null)
                result = new ObjectUri(Broker.GetObjectId(activeMdiChild));

            return result;
        }

        #endregion

        #region subscriptions

        /// <summary>
        /// Hooks any Form, not only supported MDI children. UnSubscribeToEvents must receive the
        /// same form to detach these handlers.
        /// </summary>
        public override void SubscribeToEvents(Object o)
		{
			base.SubscribeToEvents(o);

			Form target = o as Form;
			if (target != null)
			{			
				target.Activated   += new EventHandler(OnActivated);
				target.FormClosing += new FormClosingEventHandler(OnFormClosing);
				target.Deactivate  += new EventHandler(OnDeactivated);
			}
		}

		public override void UnSubscribeToEvents(Object o)
		{
			base.UnSubscribeToEvents(o);

			Form target = o as Form;
			if (target != null)
			{
                target.Activated   -= new EventHandler(OnActivated);
                target.FormClosing -= new FormClosingEventHandler(OnFormClosing);
                target.Deactivate  -= new EventHandler(OnDeactivated);
			}
		}

		protected virtual void OnDeactivated(object sender, System.EventArgs e)
		{
			Form target = sender as Form;
			if (target != null)
				ThrowEvent(Broker.GetIdFromObject(target), "Deactivated");
		}


        /// <summary>
        /// Runs on every closing attempt before the close is final, so Closing can be reported for
        /// a close that a FormClosing handler cancels.
        /// </summary>
        protected virtual void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			Form target = sender as Form;
			if (target != null)
				ThrowEvent(Broker.GetIdFromObject(target), "Closing");
		}

		protected virtual void OnActivated(object sender, System.EventArgs e)
		{
			Form target = sender as Form;
			if (target != null)
				ThrowEvent(Broker.GetIdFromObject(target), "Activated");
		}

        #endregion
	}
}
