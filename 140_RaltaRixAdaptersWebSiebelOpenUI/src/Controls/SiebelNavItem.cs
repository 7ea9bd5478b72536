/*
 * Represents one navigation destination inside a SiebelNavControl. Attaching subscribes
 * OnNavigating to the nav target's virtual interface, so every navigation is tested against
 * MatchData. MatchData falls back to Data when its text is empty. A match fires Navigating
 * synchronously, lets handlers cancel it, and otherwise fires Navigated asynchronously. Navigate
 * sends Data to the attached target.
 */
using System;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;
using RaltaRix.Adapters;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;
using System.Drawing.Design;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
	public class SiebelNavItem : ControlBase
	{
		[MemberAlias("Siebel.Navigated"),
		MemberVisibility( MemberVisibilityLevel.LocalComputer )]
		public event SiebelNavControl.SiebelNavEventHandler Navigated
		{
			add
			{
				Events.AddHandler(NavigatedEvent, value);
			}
			remove
			{
				Events.RemoveHandler(NavigatedEvent, value);
			}
		}

		[MemberAlias("Siebel.Navigating"),
		MemberVisibility( MemberVisibilityLevel.LocalComputer )]
		public event SiebelNavControl.SiebelNavEventHandler Navigating
		{
			add
			{
				Events.AddHandler(NavigatingEvent, value);
			}
			remove
			{
				Events.RemoveHandler(NavigatingEvent, value);
			}
		}

		/// <summary>
		/// Returns true only when a matching navigation was cancelled by a Navigating handler. Both
		/// non-matches and uncancelled matches return false.
		/// </summary>
		protected bool OnNavigating(string data, string caption)
		{
			if( MatchData == TextMatchData.Empty || MatchData.Text == string.Empty )
				MatchData.Text = Data;

			// The incoming navigation data is tested against the pattern. When it does not match,
			// no event fires and false is returned.
			if( MatchData.IsMatch( data ) )
			{
				SiebelNavControl.SiebelNavEventArgs args 
					= new SiebelNavControl.SiebelNavEventArgs(data, caption);
				FireEvent(NavigatingEvent, args);
				// The same args object is then passed to Navigated, so Navigated handlers see
				// whatever Navigating handlers left in it.
				if( args.Cancel )
					return true;
				FireEventAsynchronously(NavigatedEvent, args);
			}
			return false;
		}

		[Browsable(false)]
		[MemberVisibility( MemberVisibilityLevel.Internal ),
		EditorBrowsable(EditorBrowsableState.Never)]
		public override ITarget Target 
		{ 
			get { return mTarget; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		MemberVisibility( MemberVisibilityLevel.Internal )]
		public string Data
		{
			get { return mData; }
			set { mData = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData MatchData
		{
			get { 
				// Fills empty match text from Data on every read, so a pattern that was never set
				// explicitly follows the item's Data.
				if( mMatchData.Text == string.Empty ) mMatchData.Text = Data;
				return mMatchData; 
			}
			// Null is stored as TextMatchData.Empty, so the getter never reads a null field.
			set { mMatchData = value == null ? TextMatchData.Empty : value; }
		}

		[MemberAlias("Siebel.Navigate"),
		MemberVisibility( MemberVisibilityLevel.LocalComputer )]
		public void Navigate()
		{
			this.VerifyTarget();
			// VerifyTarget runs first, so with no attached target that check fails before the
			// null-Data check is reached.
			if (mData == null)
			{
				throw new System.InvalidOperationException("Navigation data is null.");
			}

			mTarget.Navigate(mData);
		}

		protected override void AttachTarget(ITarget target)
		{
			// Any target that is not a SiebelOpenUINavTarget is rejected with an exception before
			// any subscription is made.
			mTarget = target as SiebelOpenUINavTarget;
			if(mTarget == null)
			{
				throw new BaseApplicationException("Target does not implement ISiebelNav.");
			}

			mTarget.VirtualInterface.Navigating += new SiebelNavEventDelegate(OnNavigating);
		}

		
		protected override void DetachTarget()
		{
			// Unsubscribes with a new delegate for the same method, which C# removal matches by
			// target and method. mTarget must still be set here, so this relies on an earlier
			// successful attach.
			mTarget.VirtualInterface.Navigating -= new SiebelNavEventDelegate(OnNavigating);
			mTarget = null;
		}

		private TextMatchData mMatchData = TextMatchData.Empty;
		public SiebelNavItem(){}

		SiebelOpenUINavTarget mTarget;
		string mData;

		/// <summary>
		/// Distinct keys into the Events list for the two events. Each instance keeps its own
		/// handlers under these shared keys.
		/// </summary>
		private static readonly object NavigatedEvent = new object();
		private static readonly object NavigatingEvent = new object();
	}
}
