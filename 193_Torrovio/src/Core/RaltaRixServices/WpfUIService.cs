/*
 * Implements the Windows Forms designer UI service, the extended UI service and the notification
 * service for a WPF application, running dialogs on the WPF dispatcher thread. Form, window,
 * input-box, system, scrollable and notification dialogs go to a wrapped UIService, whose owner
 * comes from GetDialogOwnerWindow, so they are parented to the current WPF main window. Error and
 * plain message calls go to IMessageService through IUIThreadInvoker. The button-choice message
 * overload uses WPF's MessageBox directly and converts Windows Forms button and result enums in
 * both directions. Component-editor and tool-window requests return false.
 */
namespace Torrovio.Core.RaltaRixServices
{
    using global::RaltaRix;
    using global::RaltaRix.Properties;
    using global::RaltaRix.Services;
    using global::RaltaRix.Utils;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using System;
    using System.Windows.Interop;
    using Screen = System.Windows.Forms.Screen;
    using System.Collections;
    using System.Windows.Forms;
    using IWin32Window = System.Windows.Forms.IWin32Window;
    using WpfApp = System.Windows.Application;
    using MessageBox = System.Windows.MessageBox;
    using MessageBoxResult = System.Windows.MessageBoxResult;
    using MessageBoxButton = System.Windows.MessageBoxButton;
    using MessageBoxImage = System.Windows.MessageBoxImage;
    using System.Security.Permissions;
    using System.Windows;
    using System.Windows.Threading;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Registered as a singleton for three interfaces. The notification role is limited to
    /// design-time application containers; the other two apply to every container type.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service(typeof(System.Windows.Forms.Design.IUIService), ServiceType.Singleton, SupportedContainers.AllTypes)]
    [Service(typeof(IExtendedUIService), ServiceType.Singleton, SupportedContainers.AllTypes)]
    [Service(typeof(INotificationService), ServiceType.Singleton, SupportedContainers.DesignTimeApplication)]
    public class WpfUIService : IExtendedUIService, System.Windows.Forms.Design.IUIService, INotificationService
    {
        #region Fields

        /// <summary>
        /// The wrapped service that shows most dialogs. It gets GetDialogOwnerWindow as its owner
        /// callback.
        /// </summary>
        private readonly UIService mLegacyService;
        private readonly IMessageService mMessageService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        /// <summary>
        /// Caches a native wrapper for the main window's handle. It is reused while the handle
        /// stays the same and is only touched inside dispatcher calls.
        /// </summary>
        private NativeWindow mOwnerWindow;
        #endregion Fields

        public WpfUIService(IMessageService messageService, IUIThreadInvoker uiThreadInvoker, IDIProvider diProvider)
        {
            // The owner is supplied as a callback, so it is resolved each time it is requested
            // rather than fixed when this service is constructed.
            mLegacyService = new UIService(new UIService.GetOwnerDelegate(GetDialogOwnerWindow), diProvider);
            mMessageService = messageService;
            mUIThreadInvoker = uiThreadInvoker;
        }

        #region UIService Equivindent

        /// <summary>
        /// Passes straight through to the wrapped service; no state is kept here.
        /// </summary>
        public IWin32Window ForcedOwner
        {
            get
            {
                return this.mLegacyService.ForcedOwner;
            }
            set
            {
                this.mLegacyService.ForcedOwner = value;
            }
        }

        public IDictionary Styles
        {
            get
            {
                return this.mLegacyService.Styles;
            }
        }

        /// <summary>
        /// Determines if the UI service can open the editor for the given
        /// component.
        ///
        /// </summary>
        /// <param name="component">The component for which to display the editor.</param>
        /// <returns>Always false.</returns>
        public bool CanShowComponentEditor(object component)
        {
            return false;
        }

        /// <summary>
        /// Shows the component editor for the given component.
        ///
        /// </summary>
        /// <param name="component">The component for which to display the editor.</param>
        /// <param name="parent">An implementation of System.Windows.Forms.IWin32Window that will own the UI dialog.</param>
        /// <returns>Always false.</returns>
        public bool ShowComponentEditor(object component, IWin32Window parent)
        {
            return false;
        }

        /// <summary>
        /// Shows the specified tool window.
        ///
        /// </summary>
        /// <param name="toolWindow">The GUID of the tool window to display.</param>
        /// <returns>Always false.</returns>
        public bool ShowToolWindow(Guid toolWindow)
        {
            return false;
        }

        /// <summary>
        /// The workaround to set the main window As owner
        /// for any messagebox or custom dialog called from the 
        /// Runtime service.
        /// </summary>
        public IWin32Window GetDialogOwnerWindow()
        {
            // Application.MainWindow and its handle must be read on the dispatcher thread, so the
            // work runs synchronously there and hands the result out through this local.
            NativeWindow window = null;
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                Window MainWindow = WpfApp.Current.MainWindow;
                if (MainWindow == null)
                {
                    // With no main window, this exception is raised inside the dispatched call and
                    // reaches the caller of GetDialogOwnerWindow.
                    throw new System.ApplicationException("No Main Window available");
                }
                WindowInteropHelper wih = new WindowInteropHelper(MainWindow);
                IntPtr handle = wih.Handle;
                // A new NativeWindow is created only when none exists or the main window's handle
                // has changed, such as after the main window was replaced. The old wrapper
                // releases its handle first so it no longer claims that window.
                if (mOwnerWindow == null || mOwnerWindow.Handle != handle)
                {
                    if (mOwnerWindow != null)
                    {
                        mOwnerWindow.ReleaseHandle();
                    }
                    mOwnerWindow = new NativeWindow();
                    mOwnerWindow.AssignHandle(handle);
                }
                window = mOwnerWindow;
            });
            
            return window;
        }

        /// <summary>
        /// Sets the UI dirty eg. status bar to show changed commands states
        ///
        /// </summary>
        public void SetUIDirty()
        {

        }

        /// <summary>
        /// Shows a dialog. This method calls the dialog to be shown on the main thread if necessary, 
        /// which enables it to invoke the same method from different threads when it needs to show 
        /// the main WPF window
        /// </summary>
        /// <param name="form">Form to be shown</param>
        /// <returns>Resulting dialog result.</returns>
        public DialogResult ShowDialog(Form form)
        {
            DialogResult result = default(DialogResult);
            Dispatcher dispatcher = WpfApp.Current.Dispatcher;
            // CheckAccess tells whether this thread owns the dispatcher. If it does, the dialog is
            // shown directly; otherwise the call is marshalled over and waits until the dialog
            // returns.
            if (dispatcher.CheckAccess())
            {
                result = this.mLegacyService.ShowDialog(form);
            }
            else
            {
                WpfApp.Current.Dispatcher.Invoke(() =>
                {
                    result = this.mLegacyService.ShowDialog(form);
                });
            }
            return result;
        }

        public void ShowError(string message)
        {
            // Message and error calls go to IMessageService on the UI thread invoker. Calls that
            // carry an exception are tagged with the RuntimeLoggerConsts.RUNTIME category.
            mUIThreadInvoker.Invoke(()=> mMessageService.ShowError(message));
        }

        public void ShowError(Exception ex)
        {
            mUIThreadInvoker.Invoke(()=> mMessageService.ShowError(RuntimeLoggerConsts.RUNTIME, ex));
        }

        public void ShowError(Exception ex, string message)
        {
            mUIThreadInvoker.Invoke(()=>mMessageService.ShowError(RuntimeLoggerConsts.RUNTIME, ex, message));
        }

        public void ShowMessage(string message)
        {
            mUIThreadInvoker.Invoke(()=> mMessageService.ShowMessage(message));
        }

        public void ShowMessage(string message, string caption)
        {
            mUIThreadInvoker.Invoke(()=>mMessageService.ShowMessage(message, caption));
        }

        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            MessageBoxResult result = default(MessageBoxResult);
            MessageBoxImage icon = default(MessageBoxImage);

            // The icon follows the caption, compared ignoring case. "Confirmation" gives a
            // question icon, "Error" (or "error") an error icon, and any other caption gets
            // default(MessageBoxImage), which is None.
            if (string.Equals("Confirmation", caption, StringComparison.OrdinalIgnoreCase))
            {
                icon = MessageBoxImage.Question;
            }
            else if (string.Equals("Error", caption, StringComparison.OrdinalIgnoreCase))
            {
                icon = MessageBoxImage.Error;
            }

            // The box is shown on the dispatcher thread. Button sets other than OK, OKCancel,
            // YesNo and YesNoCancel make GetButton throw ApplicationException there; RetryCancel
            // is one example.
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                result = MessageBox.Show(message, caption, GetButton(buttons), icon);
            });

            // The WPF result is mapped back; for example, MessageBoxResult.Yes becomes
            // DialogResult.Yes.
            return GetDialogResult(result);
        }

        public void ShowError(string message, string caption)
        {
            mUIThreadInvoker.Invoke(()=>mMessageService.ShowError(message));
        }

        public IAsyncResult Invoke(Delegate method, object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // The delegate is queued asynchronously with BeginInvoke on the shared
            // SafeInvokeHelper control. The returned IAsyncResult is the caller's only way to
            // track completion.
            return SafeInvokeHelper.InvokeControl.BeginInvoke(method, args);
        }

        public DialogResult ShowInputBox(string message, string caption, string input, out string result, bool passwordChar)
        {
            DialogResult resultDialog = default(DialogResult);
            // An out parameter cannot be captured in a lambda, so the entered text goes into this
            // local and is copied to result after the dispatched call returns.
            string localResult = default(string);
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                resultDialog = mLegacyService.ShowInputBox(message, caption, input, out localResult, passwordChar);
            });

            result = localResult;

            return resultDialog;
        }

        public void ShowException(Exception exception)
        {
            mUIThreadInvoker.Invoke(() => mMessageService.ShowError(RuntimeLoggerConsts.RUNTIME, exception));
        }

        /// <summary>
        /// Shows the exception view.
        ///
        /// </summary>
        /// <param name="exception">Exception to show</param>
        /// <param name="caption">The exception view's caption</param>
        public void ShowException(Exception exception, string caption)
        {
            mUIThreadInvoker.Invoke(() => mMessageService.ShowError(RuntimeLoggerConsts.RUNTIME, exception));
        }

        public void ShowException(string message)
        {
            // Message-only exceptions reuse the ShowError overloads and so appear as error
            // messages.
            ShowError(message);
        }

        public void ShowException(string message, string caption)
        {
            ShowError(message, caption);
        }

        DialogResult IExtendedUIService.ShowSystemMessage(IWin32Window owner, string caption, string message, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            // The explicit interface member forwards to the public method, so both call paths
            // share one dispatcher-marshalled implementation.
            return ShowSystemMessage(owner, caption, message, icon, buttons);

        }

        public DialogResult ShowSystemMessage(IWin32Window owner, string caption, string message, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            var result = default(DialogResult);
            // Like the other forwarded dialogs, this blocks the caller until the wrapped service
            // returns on the dispatcher thread.
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                result = mLegacyService.ShowSystemMessage(owner, caption, message, icon, buttons);
            });
            return result;
        }

        public bool? ShowDialog(Window window)
        {
            // Starts as null and stays null if the wrapped service's dialog returns no result.
            bool? result = null;
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                result = mLegacyService.ShowDialog(window);
            });
            return result;
        }

        public virtual DialogResult ShowScrollableMessage(string message, string caption, MessageBoxButtons buttons)
        {
            var result = default(DialogResult);
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                result = mLegacyService.ShowScrollableMessage(message, caption, buttons);
            });
            return result;
        }

        #endregion UIService Equivindent

        #region INotificationService Equivindent

        public bool Silent
        {
            // Read through the wrapped service's INotificationService view, without switching to
            // the dispatcher.
            get { return ((INotificationService)this.mLegacyService).Silent; }
        }

        public DialogResult ShowDialog(Form form, DialogResult defaultResult)
        {
            var result = default(DialogResult);
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                // defaultResult is passed unchanged to the wrapped service's INotificationService
                // implementation. The same applies to the message overload below.
                result = ((INotificationService)mLegacyService).ShowDialog(form, defaultResult);
            });
            return result;
        }

        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons, DialogResult defaultResult)
        {
            var result = default(DialogResult);
            WpfApp.Current.Dispatcher.Invoke(() =>
            {
                result = ((INotificationService)mLegacyService).ShowMessage(message, caption, buttons, defaultResult);
            });
            return result;
        }

        #endregion INotificationService Equivindent

        #region Mapping to Wpf and OS Enums

        /// <summary>
        /// Maps Win and Vs based System.Windows.Forms.MessageBoxButtons
        /// to WPF's MessageBoxButtons
        /// </summary>
        /// <param name="buttons"></param>
        /// <returns></returns>
        private MessageBoxButton GetButton(MessageBoxButtons buttons)
        {
            // Only the four button sets WPF supports are mapped; AbortRetryIgnore and RetryCancel
            // reach the default branch and throw.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    return MessageBoxButton.OK;
                case MessageBoxButtons.OKCancel:
                    return MessageBoxButton.OKCancel;
                case MessageBoxButtons.YesNo:
                    return MessageBoxButton.YesNo;
                case MessageBoxButtons.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                default:
                    throw new ApplicationException($"MessageBox does not support buttons: {buttons}");
            }
        }

        /// <summary>
        /// Maps from WPF MessageBoxResult to
        /// Win and Vs based System.WIndows.forms.MessageBoxResult
        /// </summary>
        /// <param name="messageBoxResult"></param>
        private DialogResult GetDialogResult(MessageBoxResult messageBoxResult)
        {
            // Covers all five WPF MessageBoxResult values. The default branch is reached only by
            // an undefined number cast to the enum.
            switch (messageBoxResult)
            {
                case MessageBoxResult.OK:
                    return DialogResult.OK;
                case MessageBoxResult.No:
                    return DialogResult.No;
                case MessageBoxResult.Yes:
                    return DialogResult.Yes;
                case MessageBoxResult.None:
                    return DialogResult.None;
                case MessageBoxResult.Cancel:
                    return DialogResult.Cancel;
                default:
                    throw new ApplicationException($"MessageBox does not support result: {messageBoxResult}");
            }
        }
        
        #endregion
    }

}
