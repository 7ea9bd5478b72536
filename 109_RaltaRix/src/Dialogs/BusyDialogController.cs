namespace RaltaRix.Dialogs
{
    using RaltaRix.Utils;
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The handler <see cref="BusyDialog.ShowBusyDialog(Form, string, Rectangle)"/> returns. It shows the
    /// <see cref="BusyDialog"/> on a thread of its own, so the dialog keeps painting while the caller's
    /// thread does the work, and closes it when the caller is done. A controller whose dialog was never
    /// shown (while suspended) only keeps its message.
    /// </summary>
    internal class BusyDialogController : IBusyDialogHandler
    {
        private readonly object mSync = new object();
        private BusyDialog mDialog;
        private string mMessage = string.Empty;

        public void ShowBusyDialog(Form parentForm, string message, Rectangle centerArea)
        {
            mMessage = message ?? string.Empty;
            ManualResetEvent shown = new ManualResetEvent(false);

            Thread thread = new Thread(() =>
            {
                try
                {
                    // An empty area means: center on the parent form, or on the screen without one.
                    BusyDialog dialog = centerArea.IsEmpty
                        ? new BusyDialog(mMessage, parentForm)
                        : new BusyDialog(mMessage, parentForm, centerArea);
                    dialog.Shown += (sender, e) => shown.Set();
                    lock (mSync)
                    {
                        mDialog = dialog;
                    }

                    Application.Run(dialog);

                    lock (mSync)
                    {
                        mDialog = null;
                    }
                    dialog.Dispose();
                }
                finally
                {
                    shown.Set();
                }
            });
            thread.Name = "BusyDialog";
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
        }

        public string Message
        {
            get
            {
                return mMessage;
            }
            set
            {
                mMessage = value ?? string.Empty;
                string message = mMessage;
                InvokeOnDialog(dialog => dialog.Message = message);
            }
        }

        public void CloseDialog()
        {
            InvokeOnDialog(dialog => dialog.Close());
        }

        public void Dispose()
        {
            CloseDialog();
        }

        private void InvokeOnDialog(Action<BusyDialog> action)
        {
            lock (mSync)
            {
                if (mDialog != null && mDialog.IsHandleCreated && !mDialog.IsDisposed)
                {
                    BusyDialog dialog = mDialog;
                    dialog.BeginInvoke(new MethodInvoker(() => action(dialog)));
                }
            }
        }
    }
}
