/*
 * Siebel radio button that turns the element's cancelable list-box select notification into a
 * SelectedIndexChanged event, which is raised asynchronously. The subscription follows the target:
 * it is added after the base attach and removed before the base detach.
 */
using System;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel
{
	/// <summary>
	/// SiebelRadioButton provides encapsulation for Siebel radio buttons.
	/// </summary>
	public class SiebelRadioButton : SiebelControl
	{
		public SiebelRadioButton()
		{
		}
			
		#region Events

		#region SelectedIndexChanged

		private static readonly object SelectedIndexChangedEvent = new object();
		[MemberAlias("Siebel.SelectedIndexChanged")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler SelectedIndexChanged
		{
			add { Events.AddHandler(SelectedIndexChangedEvent, value); }
			remove { Events.RemoveHandler(SelectedIndexChangedEvent, value); }
		}

		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);
			// Subscribes after base.AttachTarget, so SiebelControlElement already refers to the
			// new target.
			SiebelControlElement.ControlListBoxSelect += new CancelEventHandler(OnSelectedIndexChanged);
		}

		protected override void DetachTarget()
		{
			// Unsubscribes before base.DetachTarget, while the element can still be reached.
			SiebelControlElement.ControlListBoxSelect -= new CancelEventHandler(OnSelectedIndexChanged);
			base.DetachTarget();
		}

		protected virtual void OnSelectedIndexChanged(object sender, CancelEventArgs args)
		{
			// The incoming args are ignored, so handlers of this event cannot cancel the
			// selection.
			FireEventAsynchronously(SelectedIndexChangedEvent, EventArgs.Empty);
		}
     #endregion 

     #endregion

    }
}
