/*
 * Shows message boxes, dialogs, error and exception reports and an input box for other services,
 * choosing a parent window and falling back to trace logging when the RPA flag is on. Most public
 * methods check that flag first, then pick an icon and route through ShowMessageBox or
 * SafeShowDialog. Both of those resolve the parent through GetOwner. GetOwner relies on the owner
 * delegate and UI thread id captured by the first constructor, and it marshals onto the owner's
 * thread when needed. The INotificationService members add a Silent check in front and return the
 * caller's default result instead of showing anything.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using RaltaRix.Dialogs;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Server;

namespace RaltaRix.Services
{
	public class UIService : IExtendedUIService, IUIService, INotificationService
	{
		/// <summary>
		/// Supplies the window that dialogs are parented to. The same signature is also used to
		/// marshal InternalGetOwner onto the owner's thread.
		/// </summary>
		public delegate IWin32Window GetOwnerDelegate();

        /// <summary>
        /// Win32 MessageBox button flags. The WinForms MessageBoxButtons values are the same
        /// numbers, which is why ShowSystemMessage can cast those enums straight into the type
        /// flags.
        /// </summary>
        internal class MBButton
        {
            public const uint MB_OK = 0x00000000;
            public const uint MB_OKCANCEL = 0x00000001;
            public const uint MB_ABORTRETRYCANCEL = 0x00000002;
            public const uint MB_YESNOCANCEL = 0x00000003;
            public const uint MB_YESNO = 0x00000004;
            public const uint MB_RETRYCANCEL = 0x00000005;
            public const uint MB_CANCELTRYCONTINUE = 0x00000006;
            public const uint MB_HELP = 0x00004000;
        }

        internal class MBIcon
        {
            /// <summary>
            /// The alias names below share these values: MB_ICONERROR and MB_ICONSTOP both equal
            /// MB_ICONHAND (0x10).
            /// </summary>
            public const uint MB_ICONHAND = 0x00000010;
            public const uint MB_ICONQUESTION = 0x00000020;
            public const uint MB_ICONEXCLAMATION = 0x00000030;
            public const uint MB_ICONASTERISK = 0x00000040;
            public const uint MB_USERICON = 0x00000080;
            public const uint MB_ICONWARNING = MB_ICONEXCLAMATION;
            public const uint MB_ICONERROR = MB_ICONHAND;
            public const uint MB_ICONINFORMATION = MB_ICONASTERISK;
            public const uint MB_ICONSTOP = MB_ICONHAND;
        }

        internal class MBDefButton
        {
            public const uint MB_DEFBUTTON1 = 0x00000000;
            public const uint MB_DEFBUTTON2 = 0x00000100;
            public const uint MB_DEFBUTTON3 = 0x00000200;
            public const uint MB_DEFBUTTON4 = 0x00000300;
        }

        internal class MBModal
        {
            /// <summary>
            /// MB_APPLMODAL is 0, so it is what applies when no modality bit is ORed in.
            /// </summary>
            public const uint MB_APPLMODAL = 0x00000000;
            public const uint MB_SYSTEMMODAL = 0x00001000;
            public const uint MB_TASKMODAL = 0x00002000;
        }

        internal class MBSpecial
        {
            public const uint MB_SETFOREGROUND = 0x00010000;
            public const uint MB_DEFAULT_DESKTOP_ONLY = 0x00020000;
            public const uint MB_SERVICE_NOTIFICATION_NT3X = 0x00040000;
            /// <summary>
            /// MB_TOPMOST and MB_SERVICE_NOTIFICATION_NT3X share the bit 0x40000, so either name
            /// sets the same flag.
            /// </summary>
            public const uint MB_TOPMOST = 0x00040000;
            public const uint MB_RIGHT = 0x00080000;
            public const uint MB_RTLEADING = 0x00100000;
            public const uint MB_SERVICE_NOTIFICATION = 0x00200000;
        }
        
        #region MessageBox

        internal enum MsgBoxIcon
        {
            None = 0x0000, // no MB_ICON*
            Error = 0x0010, // MB_ICONERROR
            Question = 0x0020, // MB_ICONQUESTION
            Exclamation = 0x0030, // MB_ICONEXCLAMATION
            Information = 0x0040, // MB_ICONINFORMATION
        }

        /// <summary>
        /// Result codes count up from IDOK = 1. IDOK through IDNO (1 to 7) carry the same numbers
        /// as DialogResult.OK through DialogResult.No.
        /// </summary>
        internal enum MBReturn
        {
            IDOK = 1,
            IDCANCEL,
            IDABORT,
            IDRETRY,
            IDIGNORE,
            IDYES,
            IDNO,
            IDCLOSE,
            IDHELP,
            IDTRYAGAIN,
            IDCONTINUE,
            IDTIMEOUT = 32000
        }
        #endregion

        /// <summary>
        /// CharSet.Auto together with LPTStr marshals both strings in the platform's native
        /// character width.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int MessageBoxEx(
             IntPtr hWnd,
             [MarshalAs(UnmanagedType.LPTStr)] string Message,
             [MarshalAs(UnmanagedType.LPTStr)] string Header,
             uint Type,
             ushort LanguageID);

        #region Instance members
		/// <summary>
		/// GetOwner and InternalGetOwner call this without a null check, so they need an instance
		/// made by the first constructor.
		/// </summary>
		private UIService.GetOwnerDelegate mGetOwnerDelegate;
		private readonly IDIProvider mDIProvider;
		/// <summary>
		/// Set only by the second constructor. It is read by Silent and by the INotificationService
		/// members, never by the public IUIService methods.
		/// </summary>
		private bool mSilent;
		/// <summary>
		/// Built lazily on the first read of Styles.
		/// </summary>
		private IDictionary mStyles;
		/// <summary>
		/// The thread that ran the first constructor. InternalGetOwner treats only that thread as
		/// allowed to parent a modal box.
		/// </summary>
		private int mUIThreadId;
		/// <summary>
		/// Captured once at construction from the two RaltaRixServerHelper flags, so later changes
		/// to them do not affect this instance. When true, nearly every method logs instead of
		/// showing UI.
		/// </summary>
		private bool mRPAIsEnabled;

        /// <summary>
        /// The first placeholder takes the message or built error text, and the second takes the
        /// stack trace.
        /// </summary>
        const string LOGGING_ERROR_STACKTRACE_RPAMODE_ON = "Suppressing Dialogs. Message:- {0} StackTrace:- {1}";
        const string LOGGING_RPAMODE_ON = "Suppressing Dialogs. Message:- {0}";

        /// <summary>
        /// Layout is message, blank line, exception message, blank line, source, newline, stack
        /// trace. Used by ShowError(Exception, string).
        /// </summary>
        protected readonly string ERROR_MESSAGE_1 = "{0}\r\n\r\n{1}\r\n\r\n{2}\r\n{3}";
        /// <summary>
        /// Layout is exception message, blank line, source, newline, stack trace. Used by
        /// ShowError(Exception).
        /// </summary>
        protected readonly string ERROR_MESSAGE_2 = "{0}\r\n\r\n{1}\r\n{2}";
		#endregion

		#region Constructor
		public UIService(UIService.GetOwnerDelegate getOwnerDelegate,
						 IDIProvider diProvider)
		{
			if (getOwnerDelegate == null)
				throw new ArgumentNullException("getOwnerDelegate");

			mGetOwnerDelegate = getOwnerDelegate;
			mDIProvider = diProvider;
            mRPAIsEnabled = RaltaRixServerHelper.IsRpaEnabled && RaltaRixServerHelper.IsRpaNotificationsSuppressed;
            // The constructing thread is taken as the UI thread. If the service is built on
            // another thread, InternalGetOwner returns null on the real UI thread.
            mUIThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Leaves the owner delegate, RPA flag and UI thread id at their defaults. Only the Silent
		/// behaviour of the INotificationService members is configured.
		/// </summary>
		public UIService(bool silent)
		{
			mSilent = silent;
		}
		#endregion		
        
        #region Support methods
		protected IWin32Window GetOwner()
		{
			// A forced owner is returned outright, skipping the active-window and thread checks.
			if (ForcedOwner != null)
				return ForcedOwner;

			IWin32Window owner = mGetOwnerDelegate();

			// When the owner belongs to another thread, pending messages are pumped and
			// InternalGetOwner runs on the owner's thread through Invoke, so the handle and
			// active-window checks happen there. Its thread-id check then passes only if that
			// thread is the one recorded at construction.
			if (owner is ISynchronizeInvoke && ((ISynchronizeInvoke)owner).InvokeRequired)
			{
				System.Windows.Forms.Application.DoEvents();
				owner = (IWin32Window)((ISynchronizeInvoke)owner).Invoke(new GetOwnerDelegate(InternalGetOwner), null);
			}
			else
			{
				owner = InternalGetOwner();
			}

			return owner;
		}

		protected IWin32Window InternalGetOwner()
		{
			IWin32Window owner = mGetOwnerDelegate();

			// With no owner, or an owner without a window handle, the box is shown unparented.
			if (owner == null || owner.Handle == IntPtr.Zero)
				return null;

			if (System.Threading.Thread.CurrentThread.ManagedThreadId != mUIThreadId)
				return null;  // Messageboxes must always be modal

			// GetActiveWindow reports the active window of the calling thread. The owner is used
			// only when it is that window, so boxes are never parented to an inactive window.
			if (owner.Handle.ToInt32() == User.GetActiveWindow())
				return owner;

			return null;
		}

		protected virtual DialogResult ShowMessageBox(string caption, string message, MessageBoxIcon icon, MessageBoxButtons buttons)
		{
            // In RPA mode the text goes to the event-log trace category and Ignore is returned
            // without any UI.
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return DialogResult.Ignore;
            }

			MessageBoxDefaultButton defButton;
			// Warning and Hand icons with a two-button confirmation make the second button the
			// default, so Enter selects Cancel or No. For example, caption "Delete warning" with
			// YesNo gets the Warning icon and defaults to No. MessageBoxIcon.Error shares Hand's
			// value, so an Error icon with YesNo also defaults to No.
			if ((icon == MessageBoxIcon.Warning || icon == MessageBoxIcon.Hand) &&
				(buttons == MessageBoxButtons.OKCancel || buttons == MessageBoxButtons.YesNo))
				defButton = MessageBoxDefaultButton.Button2;
			else
				defButton = MessageBoxDefaultButton.Button1;

			// GetOwner may return null, and then the box has no owner window.
			return System.Windows.Forms.MessageBox.Show(GetOwner(), message, caption, buttons, icon, defButton);
		}
        #endregion

        #region IUIService Members
        public virtual DialogResult ShowDialog(System.Windows.Forms.Form form)
        {
            if (form == null)
                throw new ArgumentNullException("form");

            try
            {
                // The RPA check sits inside the try. The trace records the owner from GetOwner,
                // and Ignore is returned without showing the form.
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, GetOwner()));
                    return DialogResult.Ignore;
                }

                return form.ShowDialog(GetOwner());

            }
            catch (Exception ex)
            {
                // Any exception thrown while showing the form is either traced or shown through
                // ShowError, and the caller receives Abort.
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG,
                       String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, ex.Message, ex.StackTrace));
                }
                else
                {
                    ShowError(ex);
                }
                return DialogResult.Abort;
            }
        }

        public virtual void ShowMessage(string message)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return;
            }

			// The caption "Information" contains neither keyword, so with OK only this call gets
			// the Information icon.
			ShowMessage(message,"Information",MessageBoxButtons.OK);
		}

        public virtual void ShowMessage(string message, string caption)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return;
            }

            ShowMessage(message, caption, MessageBoxButtons.OK);
		}

        public virtual DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return DialogResult.Ignore;
            }

			MessageBoxIcon icon;
            // The icon is chosen from the caption first, by case-insensitive substring, then from
            // the buttons. "Error log" gives Error, and "Warning" gives Warning. A neutral caption
            // gives Information with OK and Question with any other button set. Error wins when
            // both words appear.
            if ((caption != null) && (caption.IndexOf("error", StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
				icon = MessageBoxIcon.Error;
            }
            else if ((caption != null) && (caption.IndexOf("warning", StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
				icon = MessageBoxIcon.Warning;
            }
            else if (buttons == MessageBoxButtons.OK)
            {
				icon = MessageBoxIcon.Information;
            }
            else
            {
				icon = MessageBoxIcon.Question;
			}


			return ShowMessageBox(caption, message, icon, buttons);
		}

		public virtual DialogResult ShowScrollableMessage(string message, string caption, MessageBoxButtons buttons)
		{
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return DialogResult.Ignore;
            }

			// Uses the same icon rule as ShowMessage.
			MessageBoxIcon icon;
			if ((caption != null) && (caption.IndexOf("error", StringComparison.InvariantCultureIgnoreCase) >= 0))
			{
				icon = MessageBoxIcon.Error;
			}
			else if ((caption != null) && (caption.IndexOf("warning", StringComparison.InvariantCultureIgnoreCase) >= 0))
			{
				icon = MessageBoxIcon.Warning;
			}
			else if (buttons == MessageBoxButtons.OK)
			{
				icon = MessageBoxIcon.Information;
			}
			else
			{
				icon = MessageBoxIcon.Question;
			}

			// The using block disposes the dialog once SafeShowDialog returns, including when it
			// throws.
			ScrollableMessageBox dialog = new ScrollableMessageBox();
			using (dialog)
			{
				IWin32Window owner = GetOwner();
				// The as cast leaves Owner null when the handle does not map to a WinForms Form in
				// this process.
				if (owner != null)
					dialog.Owner = Form.FromHandle(owner.Handle) as Form;
				dialog.MessageIcon = icon;
				dialog.MessageButtons = buttons;
				dialog.MessageIcon = icon;
				dialog.Text = caption;
				dialog.Message = message;
				// SafeShowDialog resolves the owner again and passes it to ShowDialog, marshalling
				// to the owner's thread if needed.
				return SafeShowDialog(dialog);
			}
		}

		public virtual DialogResult ShowSystemMessage(IWin32Window owner,
													  string caption,
													  string message,
													  MessageBoxIcon icon,
													  MessageBoxButtons buttons)
		{
            // Unlike the other methods, RPA mode returns OK here.
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return DialogResult.OK;
            }

			uint idWnd = 0;

			// With no owner, the box is made system modal and topmost so it is not hidden behind
			// other windows.
			if (owner == null)
			{
				idWnd = MBModal.MB_SYSTEMMODAL |
				   MBSpecial.MB_TOPMOST;
			}

			IntPtr hWnd;

			if (owner == null)
			{
                hWnd = IntPtr.Zero;
			}
			else
			{
				hWnd = owner.Handle;
			}

			// WinForms button and icon values equal the Win32 MB_ bits, so they are ORed directly.
			// For example, YesNo (0x4) with Warning (0x30) and no owner gives 0x4 | 0x30 | 0x1000
			// | 0x40000 = 0x41034.
			uint type = (uint)buttons |	(uint)icon | idWnd;

			// The returned ID, such as IDYES (6), equals the matching DialogResult, so the cast
			// yields the right result. Language ID 0 is passed.
			return (DialogResult)MessageBoxEx(hWnd, message, caption, type, 0);
		}

		public virtual void ShowError(string message)
		{
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return;
            }
			
		ShowMessageBox("Error", message,MessageBoxIcon.Error, MessageBoxButtons.OK);}

        public virtual void ShowError(Exception ex)
		{
			// The exception is published before the RPA check, so it is recorded in both modes.
			Diagnostic.PublishException(ex, null);

			string message = string.Format(ERROR_MESSAGE_2, ex.Message,ex.Source,ex.StackTrace);

            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG,
                    String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, ex.Message,ex.StackTrace));
                return;
            }

			ShowMessageBox("Error",message,MessageBoxIcon.Error,MessageBoxButtons.OK);
		}

        public virtual void ShowError(Exception ex, string message)
        {
            // A DeleteAbortedException is dropped entirely: it is neither published nor shown.
            if (ex is Design.DeleteAbortedException)
                return;

            Diagnostic.PublishException(ex, null);

            string errorMessage;
            // A cancellation shows only the caller's message, without exception detail. All other
            // exceptions use the full ERROR_MESSAGE_1 layout.
            if (ex is OperationCanceledException)
                errorMessage = message;
            else
            {
                errorMessage = string.Format(ERROR_MESSAGE_1, message, ex.Message, ex.Source, ex.StackTrace);
            }

            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG,
                     String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, errorMessage, ex.StackTrace));
                return;
            }

            ShowMessageBox("Error", errorMessage, MessageBoxIcon.Error, MessageBoxButtons.OK);
        }

        public virtual IWin32Window GetDialogOwnerWindow()
		{
			return this.GetOwner();
		}

		public virtual IDictionary Styles
		{
			get
			{
				// The Hashtable is built once and the same one is returned afterwards, so a caller
				// that changes it changes it for every later reader.
				if (mStyles == null)
				{
					mStyles = new Hashtable();
					mStyles.Add("ArtboardBackgroundText", null);
					mStyles.Add("DialogFont", Control.DefaultFont);

					// Without a theme service, the ArtboardBackground key still exists with a null
					// value, so all three keys are always present.
					IWinFormDesignerThemeService designerThemeService =
						mDIProvider.TryGetInstance<IWinFormDesignerThemeService>();

					if (designerThemeService != null)
					{
						mStyles.Add("ArtboardBackground", designerThemeService.WinFormDesignerBackColor);
					}
					else
					{
						mStyles.Add("ArtboardBackground", null);
					}
				}

				return mStyles;
			}
		}

		public virtual bool? ShowDialog(Window window)
		{
			if (window == null)
				throw new ArgumentNullException("window");

			try
			{
                // RPA mode and any exception both return null.
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, GetOwner()));
                    return null;
                }

                // The WPF window is shown without passing the owner from GetOwner.
                return window.ShowDialog();
            }
            catch (Exception ex)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG,
                       String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, ex.Message, ex.StackTrace));
                }
                else
                {
                    ShowError(ex);
                }
                return null;
			}
		}
		
		/// <summary>
		/// Component editors, UI dirty tracking and tool windows are not handled here. These
		/// members return false or do nothing.
		/// </summary>
		public virtual bool CanShowComponentEditor(object component)
		{
			return false;
		}

		public virtual bool ShowComponentEditor(object component, IWin32Window parent)
		{
			return false;
		}

		public virtual void SetUIDirty()
		{
			;  // Nothing to do
		}

		public virtual bool ShowToolWindow(Guid toolWindow)
		{
			return false;
		}
        #endregion

        #region IExtendedUIService Members
		
		/// <summary>
		/// When set, GetOwner returns it for every dialog, bypassing the delegate and all checks.
		/// </summary>
		public IWin32Window ForcedOwner { get; set; }

		public IAsyncResult Invoke(Delegate method, object[] args)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			// Queues the delegate asynchronously on the thread that owns
			// Utils.SafeInvokeHelper.InvokeControl and returns at once. The args are passed
			// through unchanged.
			return Utils.SafeInvokeHelper.InvokeControl.BeginInvoke(method,args);

		}

        public void ShowError(string message, string caption)
        {
             if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, message));
                return;
            }

			ShowMessageBox(caption,message,MessageBoxIcon.Error,MessageBoxButtons.OK);
        }

        public DialogResult ShowInputBox(string message, string caption, string input, out string result, bool passwordChar)
        {
            // This initial Yes is always overwritten by the dialog's result before the method
            // returns.
            DialogResult dialogResult = DialogResult.Yes;
            InputBox dialog = new InputBox();

            using (dialog)
            {
                dialog.Message = message;
                dialog.Text = caption;
                dialog.Input = input;
                dialog.PasswordChar = passwordChar;

                // In RPA mode the dialog is never shown, so the out value and return come from
                // whatever DialogResult the unshown dialog already holds.
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceInfo(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                }
                else
                {
                    dialog.ShowDialog(GetOwner());
                }

                // The out value is the edited text only on OK. Any other result gives an empty
                // string.
                if (dialog.DialogResult == DialogResult.OK)
                {
                    result = dialog.Input;
                }
                else
                {
                    result = string.Empty;
                }
                dialogResult = dialog.DialogResult;
            }

            return dialogResult;
        }

        public void ShowException(string message)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON,message));
                return;
            }

            // Both this and the Exception overload default the caption to "Exception".
            ShowException(message, "Exception");
		}

        public void ShowException(string message, string caption)
        {
             if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON,message));
                return;
            }

			ScrollableMessageBox dialog = new ScrollableMessageBox();
			using (dialog)
			{
				dialog.MessageButtons = MessageBoxButtons.OK;
				dialog.MessageIcon = MessageBoxIcon.Error;
				dialog.Text = caption;
				dialog.Message = message;
				SafeShowDialog(dialog);
			}
		}

        public void ShowException(Exception exception)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG,
                    String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, exception.Message, exception.StackTrace));
                return;
            }

			ShowException(exception, "Exception");
		}

        public void ShowException(Exception exception, string caption)
        {
            if (mRPAIsEnabled)
            {
                Diagnostic.TraceError(TraceCategory.EVENTLOG, 
                    String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, exception.Message,exception.StackTrace));
                return;
            }

			ScrollableMessageBox dialog = new ScrollableMessageBox();
			using (dialog)
			{
				// Only the Exception overload forces the dialog topmost. It hands over the whole
				// exception object rather than formatted text.
				dialog.TopMost = true;
				dialog.MessageButtons = MessageBoxButtons.OK;
				dialog.MessageIcon = MessageBoxIcon.Error;
				dialog.Text = caption;
				dialog.Exception = exception;
				SafeShowDialog(dialog);
			}
		}

		private DialogResult SafeShowDialog(ScrollableMessageBox dialog)
		{
			// The owner is resolved before the RPA check, so GetOwner runs, and may marshal, even
			// when no dialog is shown.
			IWin32Window owner = GetOwner();

            if (mRPAIsEnabled)
            {
                Diagnostic.TraceInfo(TraceCategory.EVENTLOG, string.Format(LOGGING_RPAMODE_ON, dialog.Message));
                return DialogResult.OK;
            }

            // Off the owner's thread, the dialog's ShowDialog runs on that thread through Invoke
            // with the owner as its argument, and the boxed result is cast back.
            if ((owner != null) && (owner is ISynchronizeInvoke) && ((ISynchronizeInvoke)owner).InvokeRequired)
            {
                return (DialogResult)((ISynchronizeInvoke)owner).Invoke(new ShowDialogDelegate(dialog.ShowDialog), new object[] { owner });
            }
            else
            {
                return dialog.ShowDialog(owner);
            }
		}

		public bool Silent
		{
			get
			{
				return mSilent;
			}
		}
        #endregion

        #region IDialogService Members
		/// <summary>
		/// Matches Form.ShowDialog(IWin32Window), so SafeShowDialog can invoke it across threads.
		/// </summary>
		protected delegate DialogResult ShowDialogDelegate(IWin32Window owner);

		DialogResult INotificationService.ShowDialog(Form form, DialogResult defaultResult)
		{
			// Silent mode returns the caller's default without showing the form. Otherwise the
			// public ShowDialog applies its own RPA check.
			if (mSilent)
				return defaultResult;
			else
				return this.ShowDialog(form);
		}

		void INotificationService.ShowError(string message)
		{
			// These explicit members check Silent first and RPA second, then call the public
			// method, which repeats the RPA check. In Silent mode nothing is logged either.
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                    return;
                }

				this.ShowError(message);
            }
		}

		void INotificationService.ShowError(string message, string caption)
		{
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                    return;
                }
				this.ShowError(message, caption);
            }
		}

		void INotificationService.ShowMessage(string message)
		{
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));                    
                    return;
                }

				this.ShowMessage(message);
            }
        }

		void INotificationService.ShowMessage(string message, string caption)
		{
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                    return;
                }
				this.ShowMessage(message, caption);
            }
		}

		DialogResult INotificationService.ShowMessage(string message, string caption, MessageBoxButtons buttons, DialogResult defaultResult)
		{
			// Both Silent and RPA mode return the caller's defaultResult rather than Ignore.
			if (mSilent)
				return defaultResult;
			else
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceInfo(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                    return defaultResult;
                }
                return this.ShowMessage(message, caption, buttons);
            }
        }

		void INotificationService.ShowException(Exception exception)
		{
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, exception.Message, exception.StackTrace));
                    return;
                }
				this.ShowException(exception);
            }
		}

		void INotificationService.ShowException(Exception exception, string caption)
		{
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_ERROR_STACKTRACE_RPAMODE_ON, exception.Message,exception.StackTrace));
                    return;
                }
				this.ShowException(exception, caption);
            }
		}

		void INotificationService.ShowException(string message)
		{
			if (!mSilent)
            {
                if (mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                    return;
                }

				this.ShowException(message);
            }
		}

		void INotificationService.ShowException(string message, string caption)
		{
			if (!mSilent)
            {
                if(mRPAIsEnabled)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTLOG, String.Format(LOGGING_RPAMODE_ON, message));
                    return;
                }
				this.ShowException(message, caption);
            }
		}
        #endregion		
	}
}
