/*
 * Provides a hidden Windows Forms window that hosts one Citrix connection and reports its
 * lifecycle as events. ConnectHost stores the context and message service, hides the form, and
 * passes control to InternalConnectHost. InternalConnectHost moves the call onto the form's UI
 * thread when needed, sets visibility from RunInWindow and calls the subclass's StartConnection.
 * Subclasses report the outcome through OnLogon, OnConnectFailed and OnProcessExited, which raise
 * HostConnected or HostConnectionFailed with the application name held in mApplication. Window
 * messages go first to MessageReceived subscribers and reach the default window procedure only
 * when none of them handles the message.
 */
using System;
using System.Diagnostics;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using RaltaRix.Connectors.Citrix.ICAClient;
using RaltaRix.Connectors.Citrix.WFAPI;
using RaltaRix.Diagnostics;
using RaltaRix.Runtime;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Connectors.Citrix
{
    
	public abstract class ConnectorBase : System.Windows.Forms.Form, IWindowsMessageQueue
	{
		//Class variables
        protected CitrixContextData mContextData;
        protected IMessageService mMessageService;
		/// <summary>
		/// Application name reported in events until ConnectHost replaces it with the context's
		/// CitrixApplicationName.
		/// </summary>
		protected string mApplication = "ServerTest";
        /// <summary>
        /// Set by OnLogon; OnClosing treats a close before logon as a failed connection.
        /// </summary>
        protected bool mHasLogon = false;
        protected System.Threading.ManualResetEvent mCitrixTeardownEvent;
		private bool mHasConnected;
           
		public ConnectorBase()
		{
			
			// Starts unsignalled, so each wait in DisconnectHost runs for its full timeout unless
			// the event is set in the meantime.
			mCitrixTeardownEvent = new System.Threading.ManualResetEvent(false);
        }

        public IntPtr hWnd
        {
            get 
            { 
                // Reads the form's Handle property through reflection with SafeInvokeHelper rather
                // than reading it directly.
                return (IntPtr)InvokeGetProperty(this, "Handle"); 
            }
        }

        static object InvokeGetProperty(object instance, string propertyName)
        {
            return SafeInvokeHelper.GetPropertyValue(instance, Reflection.Reflector.GetProperty(propertyName, instance));
        }

		#region Event Handlers
		// Message processing
		public virtual event ReceiveHandler                MessageReceived;

		/// <summary>
		/// MessageReceived gets the first chance at every message, and a true result consumes it so
		/// base processing is skipped. With several subscribers on the multicast delegate, only the
		/// last handler's return value counts.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			bool handled = false;
			if (MessageReceived != null)
				handled = MessageReceived(null, ref m);

			if (!handled)
				base.WndProc (ref m);
		}

		#endregion


		#region Connection methods
		/// <summary>
		/// Returns an empty string on success or an error text on failure; any exception thrown
		/// here or in InternalConnectHost is caught and its message returned rather than rethrown.
		/// </summary>
		public string ConnectHost(CitrixContextData contextData, IServiceProvider provider)
		{
			try
			{
				mContextData = contextData;
                mMessageService = provider.GetService<IMessageService>(true);
				mApplication = contextData.CitrixApplicationName;

                //Hide the form to prevent flicker
                base.Hide();
				return InternalConnectHost(contextData, provider);
			}
			catch(Exception ex)
			{
				return ex.Message;
			}
		}


		public void DisconnectHost()
		{
			try
			{
				// Resets the event and then waits up to one second, twice, so the call can block
				// for about two seconds; exceptions are published, not rethrown.
				mCitrixTeardownEvent.Reset();
				mCitrixTeardownEvent.WaitOne(1000, false);
				mCitrixTeardownEvent.Reset();
				mCitrixTeardownEvent.WaitOne(1000, false);
			}
			catch(Exception ex)
			{
				Diagnostic.PublishException(ex, null);
			}
		}
		/// <summary>
		/// Builds a space-separated command line from context values and ends it with a trailing
		/// space so subclasses can append switches. For example, ContextSuffix "2" produces
		/// "--contextSuffix 2" and "--logSuffix Server2".
		/// </summary>
		public virtual string GetRuntimeArguments(CitrixContextData contextData)
		{
			string args =
				 "--contextId " + contextData.ContextUniqueId + " "                                +
				 "--contextSuffix " + contextData.ContextSuffix + " "                                +
				 "--context " + contextData.Name + " "                                +
				 "--pingInterval " + contextData.VcPingInterval + " "                                 +
				 "--responseWait " + contextData.CitrixMessageResponseWaitTimeout + " "                +
				 "--logSuffix Server" + contextData.ContextSuffix + " ";

			return args;
		}

		protected abstract string StartConnection(CitrixContextData contextData, IServiceProvider provider);
		#endregion

	    #region Citrix events
		protected void OnProcessExited(object sender, EventArgs e)
		{
			// Expects the sender to be a Process and mContextData to have been set by ConnectHost.
			Process process = (Process)sender;
			Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, 
				mContextData.Name + ": " + process.StartInfo.FileName + 
				" has exited with exit code " + process.ExitCode);
		}

		protected void OnLogon(object sender, EventArgs e)
		{
			mHasLogon = true;

			if (HostConnected != null)
				HostConnected(new CitrixEventArgs(mApplication));
		}


		protected void OnConnectFailed(object sender, EventArgs e)
		{
			string reason = "";
			// Raises the failure event with an empty reason and then closes the form.
			if (HostConnectionFailed != null)
				HostConnectionFailed(new CitrixEventArgs(mApplication, reason));

			base.Close();
		}


		protected void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Reports a failure whenever the form closes before both a connection and a logon have
			// been recorded.
			if ((mHasConnected == false) || (mHasLogon == false))
			{
				if (HostConnectionFailed != null)
				{
					string reason = "";
					HostConnectionFailed(new CitrixEventArgs(mApplication, reason));
				}
			}
		}
		#endregion

		#region Connection events

		public virtual event CitrixEventHandler   HostConnected;
		public virtual event CitrixEventHandler   HostDisconnected;
		public virtual event CitrixEventHandler   HostConnectionFailed;

		#endregion


		protected string InternalConnectHost(CitrixContextData contextData, IServiceProvider provider)
		{
            // Off the UI thread, the method calls itself again synchronously through Invoke and
            // returns that result. On the UI thread it shows the form only when RunInWindow is
            // true, keeps it invisible otherwise, and then starts the connection.
            if (base.InvokeRequired)
            {
                return (string)Invoke(new InternalConnectHostDelegate(InternalConnectHost), contextData, provider);
            }
            else
            {
                if (contextData.RunInWindow == false)
                {
                    base.Visible = false;
                }
                else
                {
                    base.Show();
                }

                return StartConnection(contextData, provider);
            }
        }

		private delegate string InternalConnectHostDelegate(CitrixContextData contextData, IServiceProvider provider);
	}
}
