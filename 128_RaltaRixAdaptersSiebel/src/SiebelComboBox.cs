/*
 * Adds a SelectedIndexChanged event to the Siebel control adapter. When the attached element
 * reports a list box selection, the event is raised asynchronously with empty arguments.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Siebel;
using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Siebel
{
	public class SiebelComboBox : RaltaRix.Adapters.Siebel.SiebelControl
	{
		public SiebelComboBox()
		{
		}

		#region Private Fields

		/// <summary>
		/// Static identity key under which this event's handlers are stored in the inherited Events
		/// list.
		/// </summary>
		private static readonly object SelectedIndexChangedEvent = new object();

		#endregion
	
		#region Events

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.SelectedIndexChanged")]
		public event EventHandler SelectedIndexChanged
		{
			add {Events.AddHandler(SelectedIndexChangedEvent, value);}
			remove {Events.RemoveHandler(SelectedIndexChangedEvent, value);}
		}

		#endregion

		#region Attach and Detach

		/// <summary>
		/// Runs the base first so the focus and popup handlers are wired, then subscribes to list
		/// box selections. DetachTarget undoes these steps in reverse order.
		/// </summary>
		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget (target);
			SiebelControlElement.ControlListBoxSelect += new CancelEventHandler(OnSelectedIndexChanged);
		}

		protected override void DetachTarget()
		{
			SiebelControlElement.ControlListBoxSelect -= new CancelEventHandler(OnSelectedIndexChanged);
			base.DetachTarget ();
		}

		#endregion

		#region Event Handlers
		
		/// <summary>
		/// The element's CancelEventArgs are neither read nor passed on, so handlers can't see or
		/// set Cancel for the selection.
		/// </summary>
		protected virtual void OnSelectedIndexChanged(object sender, CancelEventArgs args)
		{
			FireEventAsynchronously(SelectedIndexChangedEvent, EventArgs.Empty);
		}

		#endregion
	}
}
