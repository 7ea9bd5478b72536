/*
 * Fills a login form's user name and password text boxes from the assisted sign-on service and
 * clicks its login button, either when the watched controls are created (AutoFillOnCreate) or when
 * PerformLogin is called. Each watched control has a ControlInfo in mInfoFromControl, which is
 * also the lock for the shared state. The login button's Created handler waits for created text
 * boxes to be filled. TryLogin then checks that every control exists, treats a quick reappearance
 * of the form as a failed login, asks the user for new credentials and clicks. Cached credentials
 * are dropped when the adapter stops.
 */
using System;
using System.Collections.Generic;
using Broker = Torrovio.RaltaRix.Services;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.Adapters.Controls;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.AssistedSignOn
{
	/// <summary>
	/// One instance serves one Credential and up to three controls; a null control passed to the
	/// constructor is simply not watched.
	/// </summary>
	public class CredentialMonitor
	{
		/// <summary>
		/// Per-control flags read by TryLogin and WaitForLogin; instances live only in
		/// mInfoFromControl and are written under its lock.
		/// </summary>
		private class ControlInfo
		{
			/// <summary>
			/// True between the control's Created and Destroyed events; TryLogin does nothing until
			/// every watched control has it set.
			/// </summary>
			public bool ProcessedCreated { get; set; }
			/// <summary>
			/// Set at the end of OnControlCreated and not cleared in this class; WaitForLogin polls
			/// it for created text boxes.
			/// </summary>
			public bool IsControlProcessed { get; set; }
			public bool IsAutoFillTextEmpty { get; set; }
			public CredentialControlOption CredentialOption { get; private set; }
			public MatchControl Control { get; private set; }

			public ControlInfo(MatchControl control, CredentialControlOption credentialOption)
			{
				if (control == null)
					throw new ArgumentNullException("control");

				// Starts true, so a control whose fill never got far enough (no credentials, or
				// not yet created) counts as an empty user name, which makes TryLogin prompt the
				// user.
				IsAutoFillTextEmpty = true;
				CredentialOption = credentialOption;
				Control = control;
			}
		}

		/// <summary>
		/// Shown in the credential dialog that TryLogin opens after an empty user name or a
		/// detected failed login.
		/// </summary>
		private const string REENTER_CREDENTIALS_MESSAGE = "Failed to automatically login.  Please re-enter your credentials:";

		private IAdapter mAdapter;

		private readonly IAssistedSignOnService mAssistedSignOnService;
		private readonly Broker.ITestStatusService mTestStatusService;
		private readonly ICredentialButton mLoginControl;
		private readonly Credential mCredential;

		/// <summary>
		/// Number of consecutive login attempts seen within FailedLoginRematchDetectTime of the
		/// previous one; IsAutomaticRetry increments and resets it.
		/// </summary>
		private int mLoginRetryCount = 0;
		/// <summary>
		/// Keyed by the control itself; also the object every method locks on.
		/// </summary>
		private readonly Dictionary<MatchControl, ControlInfo> mInfoFromControl = new Dictionary<MatchControl, ControlInfo>();
		/// <summary>
		/// Only ApplicationKey is used as a key here, and null results from the service are never
		/// stored.
		/// </summary>
		private Dictionary<string, ICredentialInfo> mCredentialInfoCache = new Dictionary<string, ICredentialInfo>();
		/// <summary>
		/// MinValue makes the first IsAutomaticRetry see a huge elapsed time, so the first login is
		/// never treated as a retry.
		/// </summary>
		private DateTime mLastLoginAttempt = DateTime.MinValue;
		/// <summary>
		/// Passed to the first GetCredentials request; the re-request in TryLogin passes null
		/// instead.
		/// </summary>
		private CredentialParameter mCredentialParameter;

		public string ApplicationKey
		{
			get
			{
				if (mCredential == null)
					return String.Empty;

				return mCredential.ApplicationKey;
			}
		}

		/// <summary>
		/// All validation runs before any event subscription, so a throw leaves no handler
		/// attached. The login control must implement ICredentialButton; the test status service is
		/// optional and may stay null.
		/// </summary>
		public CredentialMonitor(Credential credential, IAdapter adapter, MatchControl userNameTextBox, MatchControl passwordTextBox,
			MatchControl loginControl)
		{
			if (adapter == null) { throw new ArgumentNullException("adapter"); }
			if (adapter.Site == null) { throw new ArgumentNullException("Site"); }
			if (credential == null) { throw new ArgumentNullException("credential"); }

			mCredential = credential;

			if (loginControl != null)
			{
				mLoginControl = loginControl as ICredentialButton;

				if (mLoginControl == null)
					throw new ApplicationException("loginControl must implement ICredentialButton.  ActualType: " + loginControl.GetType().FullName);
			}

			// Create service
			mAssistedSignOnService = adapter.Site.GetService(typeof(IAssistedSignOnService)) as IAssistedSignOnService;
			if (mAssistedSignOnService == null)
				throw new ServiceNotAvailableException(typeof(IAssistedSignOnService));

			mTestStatusService = adapter.Site.GetService(typeof(Broker.ITestStatusService)) as Broker.ITestStatusService;

			// Example: an adapter with an empty FriendlyName and ApplicationKey "App1" sends
			// "App1" as the friendly name.
			string friendlyName = String.IsNullOrEmpty(adapter.FriendlyName) ? ApplicationKey : adapter.FriendlyName;
			mCredentialParameter = new CredentialParameter(CredentialParameterType.AdapterFriendlyName, friendlyName, adapter.UniqueId.ToString(), "");

			//
			// Create the mappings from controls to what type they are
			//

			// User Name
			StartMonitoringControl(userNameTextBox, CredentialControlOption.UserName);

			// Password
			StartMonitoringControl(passwordTextBox, CredentialControlOption.Password);

			// Login
			StartMonitoringControl(loginControl, CredentialControlOption.LoginButton);

			// Set the reference to the adapter
			if (mAdapter == null)
			{
				mAdapter = adapter;
				// The Stopped handler clears the cached credentials of the stopping adapter's
				// credentials.
				mAdapter.Stopped += Adapter_Stopped;
			}
		}

		/// <summary>
		/// Removes the Created handler from each watched control so no further automatic fill or
		/// login starts; the dictionary entries stay.
		/// </summary>
		public void StopMonitoring()
		{
			// If this credential setting isn't set, the credential monitor isn't listening to the OnCreated event
			if (!mCredential.AutoFillOnCreate)
				return;

			lock (mInfoFromControl)
			{
				foreach (MatchControl control in mInfoFromControl.Keys)
				{
					control.Created -= OnControlCreated;
				}
			}
		}

		/// <summary>
		/// This is used when the AutoFillOnCreate property is false.  The user will want
		/// to manually trigger the login (e.g. in an Application.Activate block).
		/// </summary>
		/// <returns></returns>
		public bool PerformLogin()
		{
			// The nested locks in AutoFillControls and AutoFillText are re-entered on the same
			// thread. Returns true also when there is no login button, since ClickLoginButton
			// reports that as success. It does not set mLastLoginAttempt, so manual logins are not
			// counted by IsAutomaticRetry.
			lock (mInfoFromControl)
			{
				if (AutoFillControls())
					return ClickLoginButton();
			}

			return false;
		}

		/// <summary>
		/// Starts the monitoring process for a specific credential control.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="credentialOption"></param>
		private void StartMonitoringControl(MatchControl control, CredentialControlOption credentialOption)
		{
			// It's acceptable that control is null
			if (control == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.ASSISTED_SIGN_ON, "CredentialMonitor.StartMonitoringControl().  control is null.  No need to monitor.");
				return;
			}

			ControlInfo controlInfo = new ControlInfo(control, credentialOption);
			// Dictionary.Add throws ArgumentException if this control is already watched, so the
			// constructor's three controls must be distinct or null.
			mInfoFromControl.Add(control, controlInfo);

			// Without AutoFillOnCreate no handlers are attached and filling happens only through
			// PerformLogin.
			if (mCredential.AutoFillOnCreate)
			{
				control.Created += OnControlCreated;
				control.Destroyed += OnControlDestroyed;
			}
		}

		/// <summary>
		/// If the credential option is valid, will attempt to complete the AutoFill process for the control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnControlCreated(object sender, EventArgs e)
		{
			ControlInfo info;
			if (!ValidateSender(sender, out info))
				return;

			// WaitForLogin runs before taking the lock because it polls flags that text box
			// handlers set only while holding that lock; waiting inside it would block them and
			// never end.
			if (info.CredentialOption == CredentialControlOption.LoginButton)
				WaitForLogin();

			lock (mInfoFromControl)
			{
				// Autofill the text to the textbox
				if (info.CredentialOption != CredentialControlOption.LoginButton)
					AutoFillText(info);

				// Set before TryLogin so the button's own entry passes TryLogin's
				// every-control-created check. TryLogin runs only from the login button's handler,
				// so an automatic login needs the text boxes created no later than the button.
				info.ProcessedCreated = true;

				if (info.CredentialOption == CredentialControlOption.LoginButton)
					TryLogin();

				info.IsControlProcessed = true;
			}
		}

		/// <summary>
		/// Polls every 500 ms with no time limit until no watched control whose exact type is
		/// TextBox is both created and unprocessed; subclasses of TextBox and controls not yet
		/// created are not waited for.
		/// </summary>
		private void WaitForLogin()
		{
			bool processedAllControls = false;

			while (!processedAllControls)
			{
				processedAllControls = true;

				foreach (ControlInfo info in mInfoFromControl.Values)
				{
					if (info.Control.GetType() == typeof(Adapters.Controls.TextBox) && !info.IsControlProcessed && info.Control.IsCreated)
					{
						processedAllControls = false;
						break;
					}
				}

				if (!processedAllControls)
					System.Threading.Thread.Sleep(500);
			}
		}

		/// <summary>
		/// Clearing ProcessedCreated makes TryLogin skip logins until this control is created
		/// again.
		/// </summary>
		private void OnControlDestroyed(object sender, EventArgs e)
		{
			ControlInfo info;
			if (!ValidateSender(sender, out info))
				return;

			lock (mInfoFromControl)
			{
				info.ProcessedCreated = false;
			}
		}

		/// <summary>
		/// 'Tries' to do the AutoFill process on the controlInfo.  This means that no error or exception will be
		/// thrown if something does not perform correctly.
		/// </summary>
		/// <param name="controlInfo"></param>
		/// <returns></returns>
		private bool AutoFillText(ControlInfo controlInfo)
		{
			if (controlInfo == null) { throw new ArgumentNullException("controlInfo"); }

			//
			// Get the information from the CredentialCache
			//   NOTE:  At this point, the AssistedSignOnService will inform the user
			//                       asking to fill in the credentials
			//
			string textToAutoFill = String.Empty;

			Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillText - Checking credential cache count: '{0}'",
				mCredentialInfoCache.Count));

			ICredentialInfo credentialInfo;
			// A cache miss asks the service, passing mCredentialParameter; exceptions from the
			// service reach the caller, unlike a failure to set Text below.
			if (!mCredentialInfoCache.TryGetValue(ApplicationKey, out credentialInfo))
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillText - Requesting credentials for {0}", ApplicationKey));

				credentialInfo = mAssistedSignOnService.GetCredentials(ApplicationKey, mCredentialParameter);

				// Update the cache if anything other than null was returned.
				if (credentialInfo != null)
					mCredentialInfoCache.Add(ApplicationKey, credentialInfo);
			}

			// Returning here leaves IsAutoFillTextEmpty unchanged (true for a first fill), which
			// later makes TryLogin prompt for credentials.
			if (credentialInfo == null)
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillText - AutoFillService could not find credentials for Application: '{0}'",
					ApplicationKey));
				return false;
			}

			// Set the control information
			if (!controlInfo.Control.IsCreated)
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillText - Control is not Created. Control Name: {0} ID: '{1}'",
					controlInfo.Control.Name, controlInfo.Control.GetUniqueId()));
				return false;
			}

			// LoginButton and any other option leave textToAutoFill empty.
			switch (controlInfo.CredentialOption)
			{
				case CredentialControlOption.Domain:
					textToAutoFill = credentialInfo.Domain;
					break;

				case CredentialControlOption.UserName:
					textToAutoFill = credentialInfo.UserName;
					break;

				case CredentialControlOption.Password:
					textToAutoFill = credentialInfo.Password;
					break;
			}

			// Recorded before the ICredentialTextBox check, so TryLogin sees the emptiness even if
			// the text cannot be set.
			controlInfo.IsAutoFillTextEmpty = String.IsNullOrEmpty(textToAutoFill);

			ICredentialTextBox textBox = controlInfo.Control as ICredentialTextBox;
			if (textBox == null)
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillText - Control is not of type ICredentialTextBox. Control Name: {0} ID: '{1}'",
					controlInfo.Control.Name, controlInfo.Control.GetUniqueId()));
				return false;
			}

			try
			{
				textBox.Text = textToAutoFill;
			}
			catch (Exception e)
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillText - Error setting Text property. Control Name: {0} ID: '{1}'",
					controlInfo.Control.Name, controlInfo.Control.GetUniqueId()));

				Diagnostic.PublishException(e);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Will try to login if there is a button to click on.  Prompts the user if the login was healed (auto-clicked the wrong button).
		/// </summary>
		private void TryLogin()
		{
			// Without a button there is nothing to click and no retry detection.
			if (mLoginControl == null)
				return;

			bool autoFillTextBoxWasEmpty = false;

			lock (mInfoFromControl)
			{
				// Make sure all the controls were processed and determine values we need
				foreach (ControlInfo info in mInfoFromControl.Values)
				{
					// Any watched control not yet created ends the attempt without clicking or
					// updating mLastLoginAttempt.
					if (!info.ProcessedCreated)
						return;

					// If this type of control was the User Name type, then note whether the auto fill text was
					//   empty.  Used to determine if we should prompt for AutoHealing.
					if (info.CredentialOption == CredentialControlOption.UserName)
						autoFillTextBoxWasEmpty = info.IsAutoFillTextEmpty;
				}

				//
				// Detect if this is an automatic re-try.  If it is, then prompt the user for
				//   his new credentials.  This is known as 'healing'.
				//
				bool exceededAttempts;
				// Called even when the user name was empty, because it also advances or resets
				// mLoginRetryCount.
				bool isAutomaticRetry = IsAutomaticRetry(out exceededAttempts);

				if (autoFillTextBoxWasEmpty || isAutomaticRetry)
				{
					// Returning here does not update mLastLoginAttempt, so once
					// FailedLoginRematchDetectTime has passed the next check resets the count.
					if (exceededAttempts)
					{
						Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.TryLogin() - " +
							"Detected an auto login retry, but exceeded retry attempts. Will not retry to login. ApplicationKey: '{0}'",
							ApplicationKey));
						return;
					}

					try
					{
						bool loopAgain = true;

						// When the first fill had an empty user name, the dialog repeats until the
						// service returns a non-empty one; otherwise it runs once.
						while (loopAgain)
						{
							bool cancelSettingNewCredentials;
							bool usedDefaults;

							// Note: this will automatically detect the existing credentials (if they exist) and
							//    ask the user to 're-enter' the data.  If the user's credentials were wrong, she'll
							//    have to find the correct credentials.  If the credentials weren't beginning used correctly
							//    earlier, then the credentials she enters will fix the problem.
							mAssistedSignOnService.ShowCredentialDialog(ApplicationKey, REENTER_CREDENTIALS_MESSAGE,
								out usedDefaults, out cancelSettingNewCredentials);

							// Detect if the user wants to stop trying to login to application
							if (cancelSettingNewCredentials)
							{
								Diagnostic.TraceInfo(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.TryLogin() - " +
									"Detected auto login failure.  User declined to try new credentials. Will not retry to login. ApplicationKey: '{0}'",
									ApplicationKey));
								return;
							}

							// Get the new credentials.  This will be used as the default value in the next round of checks
							ICredentialInfo newCredentialInfo = null;
							// Removing first makes the following lookup miss, so credentials are
							// re-read from the service after the dialog.
							mCredentialInfoCache.Remove(ApplicationKey);
							if (!mCredentialInfoCache.TryGetValue(ApplicationKey, out newCredentialInfo))
							{
								newCredentialInfo = mAssistedSignOnService.GetCredentials(ApplicationKey, null);

								if (newCredentialInfo == null)
								{
									// Caught by the handler below, which logs it; control then
									// falls through to the login click with whatever the controls
									// already hold.
									throw new ApplicationException(String.Format("Could not find credentials for AppKey: '{0}'",
										ApplicationKey));
								}

								mCredentialInfoCache[ApplicationKey] = newCredentialInfo;
							}

							// Recheck whette we must workaround empty username
							if (autoFillTextBoxWasEmpty)
								loopAgain = String.IsNullOrEmpty(newCredentialInfo.UserName);
							else
								loopAgain = false;
						}

						// Now try to fill in the new credentials
						if (!AutoFillControls())
						{
							Diagnostic.TraceInfo(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.TryLogin() - " +
								"Detected auto login failure.  User entered new credentials. Error auto filling new credentials. "
								+ "Will not retry to login. ApplicationKey: '{0}'",
								ApplicationKey));
							return;
						}
						else
						{
							Diagnostic.TraceInfo(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.TryLogin() - " +
								"Detected auto login failure.  User entered new credentials. Will now retry to login. ApplicationKey: '{0}'",
								ApplicationKey));
						}
					}
					catch (Exception e)
					{
						Diagnostic.TraceError(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.TryLogin() - " +
							"Detected auto login failure. Error asking user for new credentials. ApplicationKey: '{0}'",
							ApplicationKey));
						Diagnostic.PublishException(e);
					}
				}

				// A missing test status service counts as not testing. The timestamp set below is
				// recorded even when the click is skipped in design mode or fails, and
				// IsAutomaticRetry measures from it.
				bool isTesting = mTestStatusService != null && mTestStatusService.GetStatus() == Broker.TestStatus.Testing;

				// If the adapter is in Designer mode, and not testing, don't automatically login.  This is added
				//   to ignore cross-adapter Created events.  For example, the PB adapter says something was created
				//   even the Pkg adapter (which this is a part of) didn't see it created.
				if (!mAdapter.Site.DesignMode || isTesting)
					ClickLoginButton();

				// Set the last attempt time
				mLastLoginAttempt = DateTime.Now;
			}  /* lock */
		}

		/// <summary>
		/// Returns true if Login was pressed automatically (a while ago) and the login button is pressed again within the 
		/// period specified by the Credential object.
		/// </summary>
		private bool IsAutomaticRetry(out bool exceededAttempts)
		{
			// Example with FailedLoginRematchAttempts 2: three attempts, each within the detect
			// time of the last, give counts 1 and 2 (retry, prompt), then 3, which exceeds 2 and
			// stops further attempts. A longer gap resets the count to 0.
			exceededAttempts = false;

			// Check that the login was automatic and enough time from the last attempt has passed
			double timeFromLast = DateTime.Now.Subtract(mLastLoginAttempt).TotalMilliseconds;
			// FailedLoginRematchDetectTime is compared against elapsed milliseconds.
			if (timeFromLast > mCredential.FailedLoginRematchDetectTime)
			{
				// Reset the loop count
				mLoginRetryCount = 0;
				return false;
			}

			// At this point, the user must restart the application to auto login again.
			mLoginRetryCount++;

			if (mLoginRetryCount > mCredential.FailedLoginRematchAttempts)
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.IsAutomaticRetry() - " +
					"Exceeded '{0}' retry attempts for Application: '{1}'.  Will no longer try to auto login.",
					mCredential.FailedLoginRematchAttempts,
					ApplicationKey));

				exceededAttempts = true;

				return true;
			}

			return true;
		}

		/// <summary>
		/// 'Tries' to do the AutoFill process on the mInfoFromControl types.  This means that other errors or exceptions
		/// will be thrown if something does not perform correctly.
		/// </summary>
		/// <returns></returns>
		private bool AutoFillControls()
		{
			// Check controls were created and process them all
			lock (mInfoFromControl)
			{
				// Stops at the first control that is not created (the login button included) or
				// fails to fill; controls filled before it keep their new text.
				foreach (MatchControl control in mInfoFromControl.Keys)
				{
					if (!control.IsCreated)
					{
						Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillControls - Control: '{0}' was not created.",
							control.Name));
						return false;
					}

					// Will not AutoFill for the login button
					ControlInfo info = mInfoFromControl[control];
					if (info.CredentialOption != CredentialControlOption.LoginButton)
					{
						if (!AutoFillText(info))
						{
							Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.AutoFillControls - AutoFill failed. Control Name: {0} ID: '{1}'",
								info.Control.Name, info.Control.GetUniqueId()));

							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true if the login button exists, and was clicked
		/// </summary>
		/// <returns></returns>
		private bool ClickLoginButton()
		{
			// A missing button counts as success, so PerformLogin returns true after filling
			// alone.
			if (mLoginControl == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.ASSISTED_SIGN_ON, "CredentialMonitor.ClickLoginButton() - mLoginControl is null.  Will not PerformClick.");
				return true;
			}

			Diagnostic.TraceInfo(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.ClickLoginButton() - AutoFillService Performing Click on Button.  Name: '{0}' Id: '{1}'",
				mLoginControl.Site.Name, mLoginControl.GetUniqueId()));

			// Click failures are logged and reported as false rather than thrown.
			try
			{
				mLoginControl.PerformClick();
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMonitor.ClickLoginButton() - Error clicking login button.  Name: '{0}' Id: '{1}'",
					mLoginControl.Site.Name, mLoginControl.GetUniqueId()));
				Diagnostic.PublishException(e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Validates the sender to ensure it is a MatchControl and matches the MatchControls that are currently
		/// being monitored.
		/// </summary>
		/// <param name="sender"></param>
		private bool ValidateSender(object sender, out ControlInfo controlInfo)
		{
			// A null sender throws; a sender that is not a MatchControl, or is not in
			// mInfoFromControl, is traced and rejected.
			if (sender == null) { throw new ArgumentNullException("sender"); }

			controlInfo = null;

			MatchControl control = sender as MatchControl;
			if (control == null)
			{
				Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, String.Format("CredentialMontior.ValidateSender - sender is not a MatchControl. Actual Type: '{0}'",
					sender.GetType().FullName));
				return false;
			}

			lock (mInfoFromControl)
			{
				if (!mInfoFromControl.TryGetValue(control, out controlInfo))
				{
					Diagnostic.TraceWarning(TraceCategory.ASSISTED_SIGN_ON, "CredentialMontior.ValidateSender - not monitoring control: " + control);
					return false;
				}
			}

			return true;
		}

		private void Adapter_Stopped(object sender, EventArgs e)
		{
			// Unsubscribing first keeps this handler from running again; mAdapter stays null
			// afterwards.
			mAdapter.Stopped -= Adapter_Stopped;
			mAdapter = null;

			// Invalidate all the credentials on adapter stop.
			IAdapter adapter = sender as IAdapter;

			// The sender is cast to the concrete Adapter class to read its Credentials. Each one's
			// cache entry is removed, so the next fill asks the service again.
			foreach (Credential cred in ((Adapter)adapter).Credentials)
				mCredentialInfoCache.Remove(cred.ApplicationKey);
		}
	}
}
