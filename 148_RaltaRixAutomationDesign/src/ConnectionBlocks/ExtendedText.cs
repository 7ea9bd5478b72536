/*
 * Extends a Northwoods Go text object so that editing in the diagram starts on a single click, on
 * a double click or never, and raises events around text changes, clicks, loss of selection and
 * the start and end of an edit. When an edit begins inside an AutomationDesignerControl, it pauses
 * the studio's global commands and subscribes to the designer shell's DesignerClosing event.
 * Ending the edit, either directly or because that designer is closing, resumes the commands,
 * removes the subscription and raises EditComplete. Text assignments pass through a cancelable
 * TextChanging event that carries the old and new text in CancelTextChangeEventArgs.
 */
using System;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Design;
using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>
	/// Provides a Go text which allows us to specify the method used to edit the value directly within the diagram
	/// </summary>
	public class ExtendedGoText : GoText
	{
		#region Data Members
		private AutomationDesignerControl mEditingDesigner;
		/// <summary>
		/// Set in DoBeginEdit and cleared in DoEndEdit, so at most one DesignerClosing handler is
		/// attached at a time.
		/// </summary>
		private IDesignerShell mSubscribedDesignerShell;//needed because some editors don't actually instantiate until they need to be shown to the user so we can detect here when a designer is closing so we can clean-up
		private TextEditStyle mEditStyle;
		/// <summary>
		/// When non-null, SelectionObject returns this object instead of the base selection object.
		/// </summary>
		private GoObject mSelectionObject;
		#endregion

		#region Events
		public event CancelTextChangeEventHandler TextChanging;
		public event EventHandler TextChanged;
		public event EventHandler LostSelection;
		public event EventHandler Click;
		/// <summary>
		/// Fires when editing is complete
		/// </summary>
		public event EventHandler EditComplete;
		/// <summary>
		/// Fires when editing is starting
		/// </summary>
		public event CancelEventHandler EditStarting;
		/// <summary>
		/// Fires after the text box has been shown as open for editing (either by view.EditLabel()) or by keyboard or mouse input with DoBeginEdit()
		/// </summary>
		public event EventHandler EditStarted;
		#endregion

		#region Constructor
		/// <summary>
		/// Default constructor
		/// </summary>
		public ExtendedGoText()
		{
			Editable = true;
		}
		/// <summary>
		/// Static selection object constructor
		/// </summary>
		public ExtendedGoText(GoObject selectionObject): this()
		{
			mSelectionObject = selectionObject;
		}
		#endregion

		#region Public Methods

		#region Overrides
		/// <summary>
		/// Overridden to return the static selection object if provided
		/// </summary>
		public override GoObject SelectionObject
		{
			get
			{
				if (mSelectionObject == null)
					return base.SelectionObject;
				else
					return mSelectionObject;
			}
		}
		#endregion
		#region New Properties
		/// <summary>
		/// Gets/Sets the edit style
		/// </summary>
		public TextEditStyle EditStyle
		{
			get{return mEditStyle;}
			set
            {
                mEditStyle=value;
				// Editable follows the style: NoEdit makes the text read-only, and every other
				// style makes it editable.
				if (mEditStyle== TextEditStyle.NoEdit)
					Editable=false;
				else
					Editable=true;
            }
		}
		/// <summary>
		/// Overridden to fire an event
		/// </summary>
		public override string Text
		{
			get{return base.Text;}
			set
			{
				// Assigning an equal value raises no events; for example, setting "A" when the
				// text is already "A" does nothing.
				if (base.Text != value)
				{
					// Starts uncancelled; if any TextChanging handler sets Cancel, the text is
					// left unchanged and TextChanged is not raised.
					CancelTextChangeEventArgs args = new CancelTextChangeEventArgs(false,base.Text,value);
					if (TextChanging!=null)
						TextChanging(this,args);
					if (!args.Cancel)
					{
						base.Text = value;
						if (TextChanged!=null)
							TextChanged(this,EventArgs.Empty);
					}
				}
			}
		}

		public string ToolTip { get; set; }
		internal void SetText(string text)
		{
			Text = text;
		}
		/// <summary>
		/// Passing false writes base.Text directly, which skips both TextChanging and TextChanged.
		/// </summary>
		internal void SetText(string text, bool sendChangeNotification)
		{
			if (sendChangeNotification)
				Text = text;
			else
				base.Text = text;
		}

		#endregion
		#endregion

		#region Private Methods
		void OnDesignerClosing(object sender, ComponentDesignerEventArgs e)
		{
			// Passes the designer recorded in DoBeginEdit, and DoEndEdit also detaches this
			// handler.
			DoEndEdit(mEditingDesigner);//This DoEndEdit() will cleanup for us
		}
		#endregion
		#region Overrides
		/// <summary>
		/// Overridden to fire an event
		/// </summary>
		public override void OnLostSelection(GoSelection sel)
		{
			base.OnLostSelection(sel);
			
			if (LostSelection != null)
				LostSelection(this,EventArgs.Empty);
		}
		/// <summary>
		/// Overriden to provide the option of turning off editing on single click
		/// </summary>
		public override bool OnSingleClick(GoInputEventArgs evt, GoView view)
		{
			if (Click!=null)
				Click(view,EventArgs.Empty);

			// Click is raised for every single click, but the click is handled by the base only
			// when the style is OnSingleClick; otherwise false is returned.
			return (EditStyle != TextEditStyle.OnSingleClick)?false:base.OnSingleClick (evt, view);
		}
		/// <summary>
		/// Overriden to provide the option of turning off editing on double click
		/// </summary>
		public override bool OnDoubleClick(GoInputEventArgs evt, GoView view)
		{
			if (Click != null)
				Click(view, EventArgs.Empty);

			// When the style is OnDoubleClick, the base single-click handling is used to respond
			// to the double click.
			return (EditStyle != TextEditStyle.OnDoubleClick) ? false : base.OnSingleClick(evt, view);
		}
		/// <summary>
		/// Overridden to make the editing designer null
		/// </summary>
		public override void DoEndEdit(GoView view)
		{
			base.DoEndEdit (view);
			// Cleared before the view check, so it is reset even when the view is not an
			// AutomationDesignerControl.
			mEditingDesigner=null;
			//this is neced to resume the global commands in the case whereby we have ended the operation without the
			//help of the global commands
			AutomationDesignerControl c = view as AutomationDesignerControl;
			// The commands are resumed and the shell handler is detached only for an
			// AutomationDesignerControl that has an Automator.
			if (c!=null && c.Automator!=null)
			{
				IStudioCommandController cc = c.Automator.Site.GetService<IStudioCommandController>(true);
				cc.ResumeGlobalCommands();

				if (mSubscribedDesignerShell != null)
				{
					mSubscribedDesignerShell.DesignerClosing -= new ComponentDesignerEventHandler(OnDesignerClosing);
					mSubscribedDesignerShell = null;
				}
			}

			// Raised on every call, whether or not a designer was involved.
			if (EditComplete!=null)
				EditComplete(this,EventArgs.Empty);
		}
		/// <summary>
		/// Overriden to fire the two events
		/// </summary>
		public override void DoBeginEdit(GoView view)
		{
			// A handler that sets Cancel stops the whole edit: commands are not paused, no
			// subscription is made and the base edit never starts.
			CancelEventArgs args = new CancelEventArgs(false);
			if (EditStarting!=null)
				EditStarting(view,args);
			if (!args.Cancel)
			{
				AutomationDesignerControl designer = view as AutomationDesignerControl;
				if (designer != null)
				{
					mEditingDesigner = designer;
				
					//this is neced for all custom editing (not Go editing)
					//to pause the global commands while the text is being edited
					IStudioCommandController cc = designer.Automator.Site.GetService<IStudioCommandController>(true);
					cc.PauseGlobalCommands();

					// Detaching any earlier subscription first keeps a repeated begin from
					// attaching OnDesignerClosing twice.
					if (mSubscribedDesignerShell != null)
						mSubscribedDesignerShell.DesignerClosing -= new ComponentDesignerEventHandler(OnDesignerClosing);
					mSubscribedDesignerShell = designer.Automator.Site.GetService<IDesignerShell>(true); ;
					mSubscribedDesignerShell.DesignerClosing += new ComponentDesignerEventHandler(OnDesignerClosing);
				}
				// The base edit runs for any view, but pausing and subscribing happen only for an
				// AutomationDesignerControl.
				base.DoBeginEdit (view);
				if (EditStarted!=null)
					EditStarted(view,EventArgs.Empty);
			}
		}
		/// <summary>
		/// Begins editing this text as if it were a normal connection block or panel, taking the standard input args and view from the connection block
		/// </summary>
		public void StartEditing()
		{
			//call the base so we don't edit ourselves
			IConnectionBlock cb = ParentNode as IConnectionBlock;
			// Requires ParentNode to be an IConnectionBlock; otherwise cb is null and reading
			// ConnectableHost throws.
			Automator automator = (Automator)HierarchyHelper.GetDesignComponentForInstance(cb.ConnectableHost);
			GoView view = (GoView)automator.Site?.GetService<IAutomationView>(true);
			// Calling the base handler skips this class's override, so Click is not raised and
			// EditStyle is not checked.
			base.OnSingleClick(new GoInputEventArgs(), view);
		}

        public override string GetToolTip(GoView view)
        {
            // Ignores the view and returns the ToolTip property, which is null until it is set.
            return ToolTip;
        }
        #endregion
	}

	/// <summary>
	/// Carries the text before and after a proposed change, along with the Cancel flag that a
	/// TextChanging handler can set.
	/// </summary>
	public class CancelTextChangeEventArgs : CancelEventArgs
	{
		private string mOldText, mNewText;

		public CancelTextChangeEventArgs(bool cancel, string oldText, string newText):base(cancel)
		{
			mOldText = oldText;
			mNewText = newText;  
		}

		/// <summary>
		/// Gets the Old Text
		/// </summary>
		public string OldText
		{
			get{return mOldText;}
		}
		/// <summary>
		/// Gets the New Text
		/// </summary>
		public string NewText
		{
			get{return mNewText;}
		}
	}

}
