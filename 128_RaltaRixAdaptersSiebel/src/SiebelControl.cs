/*
 * Base adapter that maps a Siebel control element, taken as ISiebelControlElement, onto properties
 * and events. AttachTarget subscribes to the element's focusing, losing-focus and popup
 * notifications, and DetachTarget removes them. Each notification first raises a cancelable event
 * synchronously; unless a handler cancels it, the matching completion event is then raised
 * asynchronously. Handlers live in the inherited Events list under private static keys. Members
 * call VerifyElement before touching the element, and Text reads and writes the element's Value,
 * which IsNull and the derived controls build on.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Adapters;
using System.ComponentModel;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Siebel
{
	public abstract class SiebelControl : WebControl
	{
		#region Private Fields
		
		/// <summary>
		/// Each static object is an identity key into the inherited Events list. Being static, one
		/// key per event is shared by all instances, while the handler lists stay per instance.
		/// </summary>
		static readonly object mFocusingEvent = new object();
		static readonly object mLosingFocusEvent = new object();
		static readonly object mDisplayingPopupEvent = new object();
		static readonly object mPopupDisplayedEvent = new object();
		static readonly object mLostFocusEvent = new object();
		static readonly object mGotFocusEvent = new object();

		#endregion

		#region Events
    	[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.Focusing")]
		public virtual event CancelEventHandler Focusing
		{		
			add{ Events.AddHandler(mFocusingEvent, value); }
			remove{ Events.RemoveHandler(mFocusingEvent, value); }
		}

		/// <summary>
		/// Overridden to store handlers under this class's own key, so here GotFocus is raised only
		/// by OnControlFocusing after a Focusing that nobody cancelled.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.GotFocus")]
		public override event EventHandler GotFocus
		{
			add{ Events.AddHandler(mGotFocusEvent, value); }
			remove{ Events.RemoveHandler(mGotFocusEvent, value); }
		}
		
		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.LosingFocus")]
		public virtual event CancelEventHandler LosingFocus
		{
			add{ Events.AddHandler(mLosingFocusEvent, value); }
			remove{ Events.RemoveHandler(mLosingFocusEvent, value); }
		}

		/// <summary>
		/// Like GotFocus, this is raised only from OnControlLosingFocus after a LosingFocus that
		/// nobody cancelled.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.LostFocus")]
		public override event EventHandler LostFocus
		{
			add{ Events.AddHandler(mLostFocusEvent, value); }
			remove{ Events.RemoveHandler(mLostFocusEvent, value); }
		}
		
		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.DisplayingPopup")]
		public virtual event CancelEventHandler DisplayingPopup
		{
			add{ Events.AddHandler(mDisplayingPopupEvent, value); }
			remove{ Events.RemoveHandler(mDisplayingPopupEvent, value); }
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.PopupDisplayed")]
		public virtual event EventHandler PopupDisplayed
		{
			add{ Events.AddHandler(mPopupDisplayedEvent, value); }
			remove{ Events.RemoveHandler(mPopupDisplayedEvent, value); }
		}
		
		/// <summary>
		/// Passes the element's own CancelEventArgs to the Focusing handlers and reads Cancel after
		/// FireEvent returns. If any handler set it, GotFocus is skipped. Because the args object
		/// is shared, the element that raised ControlFocusing can see the cancellation.
		/// </summary>
		protected void OnControlFocusing(object sender, CancelEventArgs e)
		{
			FireEvent(mFocusingEvent, e);
			if (!e.Cancel)
				FireEventAsynchronously(mGotFocusEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Follows the same pattern as OnControlFocusing: LosingFocus may cancel; otherwise
		/// LostFocus follows asynchronously.
		/// </summary>
		protected void OnControlLosingFocus(object sender, CancelEventArgs e)
		{
			FireEvent(mLosingFocusEvent, e);
			if (!e.Cancel)
				FireEventAsynchronously(mLostFocusEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Follows the same pattern for popups: DisplayingPopup may cancel; otherwise
		/// PopupDisplayed follows asynchronously.
		/// </summary>
		protected void OnControlPopupDisplaying(object sender, CancelEventArgs e)
		{
			FireEvent(mDisplayingPopupEvent, e);
			if (!e.Cancel)
				FireEventAsynchronously(mPopupDisplayedEvent, EventArgs.Empty);
		}
		#endregion


		#region Properties

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]	
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.FullInternal)]
		public ISiebelControlElement SiebelControlElement
		{
			// The as cast yields null instead of throwing when Element is not an
			// ISiebelControlElement. The members below call VerifyElement before they dereference
			// it.
			get{return Element as ISiebelControlElement;}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]	
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.Format")]
		public string Format
		{
			get
			{
				this.VerifyElement();
				return SiebelControlElement.Format;
			}

			set
			{
				this.VerifyElement();
				SiebelControlElement.Format = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]	
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.IsNull")]
		public virtual bool IsNull
		{
			get 
			{
				// Text is read once into a local. Null, empty or whitespace-only text such as "  "
				// counts as null.
				string text = Text;
				return text == null || text.Trim() == "";
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]	
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.Text")]
		public override string Text
		{
			get 
			{
				// Text maps to the element's Value, so every Siebel value used by the derived
				// controls passes through here, for example the "Y"/"N" of a check box.
				this.VerifyElement();
				return SiebelControlElement.Value;
			}
			
			set 
			{
				this.VerifyElement();
				SiebelControlElement.Value = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]	
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.MaxLength")]
		public virtual int MaxLength
		{
			get
			{
				this.VerifyElement();
				return SiebelControlElement.MaxLength;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]	
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.InstanceSpecific)]
		[MemberAlias("Siebel.ReadOnly")]
		public virtual bool ReadOnly
		{
			get
			{
				this.VerifyElement();
				return SiebelControlElement.ReadOnly;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Restricts attachable targets to ISiebelControl; ScrollIntoView casts the element to this
		/// same interface.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof( ISiebelControl );
		}

		protected SiebelControlType ControlType
		{
			get
			{
				this.VerifyElement();
				return SiebelControlElement.ControlType;
			}
		}

		/// <summary>
		/// Subscribes after base.AttachTarget runs, and DetachTarget unsubscribes before
		/// base.DetachTarget, so the handlers are wired only while the base is attached.
		/// SiebelComboBox keeps the same order for its own handler.
		/// </summary>
		protected override void AttachTarget(ITarget target)
		{
			base.AttachTarget(target);			

			SiebelControlElement.ControlFocusing += new CancelEventHandler(OnControlFocusing);			
			SiebelControlElement.ControlLosingFocus += new CancelEventHandler(OnControlLosingFocus);			
			SiebelControlElement.ControlPopupDisplaying += new CancelEventHandler(OnControlPopupDisplaying);

		}

		/// <summary>
		/// Override DetachTarget() to unregistered from events
		/// </summary>
		protected override void DetachTarget()
		{
			// A new delegate over the same instance method compares equal to the one that was
			// added, so these lines remove the subscriptions made in AttachTarget.
			SiebelControlElement.ControlFocusing -= new CancelEventHandler(OnControlFocusing);			
			SiebelControlElement.ControlLosingFocus -= new CancelEventHandler(OnControlLosingFocus);			
			SiebelControlElement.ControlPopupDisplaying -= new CancelEventHandler(OnControlPopupDisplaying);

			base.DetachTarget();
		}

		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.Focus")]
		public virtual void SiebelFocus()
		{
			this.VerifyElement();
			SiebelControlElement.Focus();
		}
		
		[MemberVisibility(MemberVisibilityLevel.InstanceAndOther)]
		[MemberAlias("Siebel.RemoveFocus")]
		public virtual void SiebelRemoveFocus()
		{
			this.VerifyElement();
			SiebelControlElement.RemoveFocus();

		}

		public override void ScrollIntoView()
		{
			// The element is cast to ISiebelControl to reach SiebelScrollIntoView, so the element
			// object must also implement that interface.
			this.VerifyElement();
			((ISiebelControl)SiebelControlElement).SiebelScrollIntoView();
		}

		public void ScrollIntoView(bool alignWithTop)
		{
			// Works like ScrollIntoView() but passes alignWithTop through to the element.
			this.VerifyElement();
			((ISiebelControl)SiebelControlElement).SiebelScrollIntoView( alignWithTop);
		}

		#endregion
	}
}
