/*
 * Connects a text adapter to the designer's interrogation interfaces by turning start and stop
 * requests into the adapter's IDesignComponent Start, Stop and IsRunning calls. StartInterrogation
 * validates the adapter's properties, raises InterrogationStarting, and then raises either
 * InterrogationFailed or InterrogationStarted. Most form and UI members either return fixed
 * values, do nothing, or throw NotSupportedException. TryGetOrCreateControl gets a
 * TextDesignControl from the adapter's site, asks it for a screen or a field, and returns that
 * component's unique identity. All members share the adapter and the IUIService captured by the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.Design
{
	/// <summary>
	/// The interrogation service used to capture mainframe element for a <see cref="TextAdapter"/>.
	/// </summary>
	public class TextInterrogationService : IInterrogationService, IInterrogationUIService
	{
		/// <summary>
		/// Cast to IDesignComponent and ITextAdapter by different members, so the adapter passed in
		/// must implement both or those casts throw InvalidCastException.
		/// </summary>
		private IAdapter mAdapter;
		/// <summary>
		/// Used only by StartInterrogation to report validation failures and start errors.
		/// </summary>
		private IUIService mUIService;

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="TextInterrogationService"/> class.
		/// </summary>
		/// <param name="adapter">The text adapter using this service.</param>
		public TextInterrogationService(IAdapter adapter) {
			mAdapter = adapter;
			// The adapter must already be sited, because a null Site throws here; a site that has
			// no IUIService gives null, which the next check turns into an exception.
			mUIService = adapter.Site.GetService(typeof(IUIService)) as IUIService;
			if (mUIService == null)
				throw new BaseApplicationException("The TextInterrogationService was unable to retrieve the IUIService.");
		}

		#endregion

		#region StartInterrogation
		/// <summary>
		/// Starts the interrogation on the <see cref="TextAdapter"/>.
		/// </summary>
		/// <param name="showForm">This property is not used.</param>
		/// <param name="showErrors">If true, any errors that happen will cause a messagebox to appear.</param>
		/// <returns>True if interrogation was successfully started, false otherwise.</returns>
		public bool StartInterrogation(bool showForm, bool showErrors) {
			// An adapter that is already running counts as success, so validation is skipped and
			// no events are raised.
			if (((IDesignComponent)mAdapter).IsRunning)
				return true;

			string errorMessage;
			// If validation fails, the error is shown whatever the value of showErrors.
			if (((ITextAdapter)mAdapter).ValidateProperties(out errorMessage)) {
				try {
					// Each attempt gets new arguments, so any InterrogationStarting handler can
					// veto it by setting Cancel.
					CancelEventArgs eventArgs = new CancelEventArgs();
					if (InterrogationStarting != null)
						InterrogationStarting(this, eventArgs);

					// A veto is reported through InterrogationFailed rather than an exception, and
					// Start is never called.
					if (eventArgs.Cancel) {
						if (InterrogationFailed != null)
							InterrogationFailed(this, EventArgs.Empty);
						return false;
					}

					((IDesignComponent)mAdapter).Start();

					// Raised only after Start has returned without throwing.
					if (InterrogationStarted != null)
						InterrogationStarted(this, EventArgs.Empty);

					return true;
				}
				catch (Exception ex) {
					// The exception is swallowed after InterrogationFailed is raised, and control
					// falls through to return false.
					if (InterrogationFailed != null)
						InterrogationFailed(this, EventArgs.Empty);
					if (showErrors) {
						// A start timeout shows only its message text, while any other exception
						// is passed whole to ShowError.
						if (ex is ProcessStartTimeoutException)
							mUIService.ShowMessage(ex.Message);
						else
							mUIService.ShowError(ex);
					}
				}
			}
			else
				mUIService.ShowError(string.Format(@"Interrogation cannot start until the following problem is corrected: " + errorMessage));

			// Reached when validation fails or when Start threw.
			return false;
		}
		#endregion

		#region StopInterrogation
		/// <summary>
		/// Stops interrogating a <see cref="TextAdapter"/>.
		/// </summary>
		public bool StopInterrogation() {
			// InterrogationStopped is raised only when a running adapter is actually stopped, but
			// the method returns true in every case, including when nothing was running.
			if (((IDesignComponent)mAdapter).IsRunning) {
				((IDesignComponent)mAdapter).Stop();
				if (InterrogationStopped != null)
					InterrogationStopped(this, EventArgs.Empty);
			}
			return true;
		}

		/// <summary>
		/// Suspends the interrogation on the <see cref="TextAdapter"/>.
		/// </summary>
		/// <param name="title">The title to display while suspended.</param>
		/// <param name="allowInterrogation">This property is not used.</param>
		/// <param name="allowSuspendDelay">This property is not used.</param>
		/// <returns>True if the interrogation was suspended, false otherwise.</returns>
		public ISuspendResumer SuspendInterrogation(string title, bool allowInterrogation, bool allowSuspendDelay) {
			// Suspension is not available for this adapter, so every call throws.
			throw new NotSupportedException();
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets a value indicating whether the target is being interrogated.
		/// </summary>
		/// <value>
		/// <c>true</c> if the target is being interrogated, otherwise <c>false</c>.
		/// </value>
		public bool Interrogating {
			// Read live from the adapter each time, so the service holds no running flag of its
			// own.
			get { return ((IDesignComponent)mAdapter).IsRunning; }
		}
		public bool IsVisible {
			// Throws for every read, so callers cannot query visibility.
			get { throw new NotSupportedException(); }
		}

		#region ShowCreateGlobalWebPageOption
		/// <summary>
		/// Allows the disabling of the 'Create Global Web Page' checkbox.
		/// </summary>
		/// <value>
		/// <c>true</c> if the 'Create Global Web Page' checkbox is visible; otherwise, <c>false</c>
		/// </value>
		public bool ShowCreateGlobalWebPageOption {
			// Always reports the option as hidden; the setter discards the value it is given.
			get { return false; }
			set { }
		}
		#endregion
		#region CreateGlobalWebPage
		/// <summary>
		/// Gets a value indicating whether [create global web page].
		/// </summary>
		/// <value>
		/// <c>true</c> if [create global web page]; otherwise, <c>false</c>.
		/// </value>
		public bool CreateGlobalWebPage {
			// Always false, whatever the Show option was set to.
			get { return false; }
		}
		#endregion

		#region ShowCreateGlobalDocumentOption
		/// <summary>
		/// Allows the disabling of the 'Create Global Document' checkbox.
		/// </summary>
		/// <value>
		/// <c>true</c> if the 'Create Global Document' checkbox is visible; otherwise, <c>false</c>
		/// </value>
		public bool ShowCreateGlobalDocumentOption {
			// Always hidden; the setter discards the value it is given.
			get { return false; }
			set { }
		}
		#endregion
		#region CreateGlobalDocument
		/// <summary>
		/// Gets a value indicating whether [create global document].
		/// </summary>
		/// <value>
		/// <c>true</c> if [create global document]; otherwise, <c>false</c>.
		/// </value>
		public bool CreateGlobalDocument {
			// Always false.
			get { return false; }
		}
		#endregion
		/// <summary>
		/// Remove a custom mode from the interrogation form.
		/// </summary>
		/// <param name="mode">The mode to remove.</param>
		public void RemoveMode(string mode) {
		}
		/// <summary>
		/// Add a custom mode to the interrogation form.
		/// </summary>
		/// <param name="mode">The mode to add.</param>
		public void AddMode(string mode) { }

		/// <summary>
		/// Flash-highlights the control with the given identity.
		/// </summary>
		/// <param name="compId">The identity of the control to highlight.</param>
		public void FlashHighlightControl(ComponentIdentity compId) {
		}

		#region SelectedMode
		/// <summary>
		/// Gets or sets the name of the selected mode.
		/// </summary>
		/// <value>
		/// The name of the currently selected mode.
		/// </value>
		public string SelectedMode {
			// There is never a selected mode, and the setter discards the value it is given.
			get { return null; }
			set {  }

		}
		#endregion


		#region Modes
		/// <summary>
		/// Gets the modes.
		/// </summary>
		/// <value>
		/// The modes.
		/// </value>
		public string[] Modes {
			// Returns null rather than an empty array, so callers must check for null before
			// enumerating.
			get { return null; }
		}
		#endregion


		#region Recording
		/// <summary>
		/// Gets or sets a value indicating whether to record Windows actions (key, mouse, callbacks).
		/// </summary>
		/// <value>
		/// <c>true</c> if recording Windows actions is on, otherwise, <c>false</c>.
		/// </value>
		public bool Recording {
			get { return false; }
			// Reads as false, but setting the property always throws, even when the value is
			// false.
			set{ throw new NotSupportedException(); }
		}
		#endregion
		#endregion

		#region FormCreated
		/// <summary>
		/// Gets a value indicating whether the interrogation form has been created.
		/// </summary>
		/// <value>
		/// <c>true</c> if the form has been created, otherwise <c>false</c>.
		/// </value>
		public bool FormCreated {
			// No interrogation form is ever created by this service.
			get { return false; }
		}
		#endregion

		#region RevertToLegacyMatchRulesPrompt
		/// <summary>
		/// Gets a message to ask the user if they want to revert to legacy match rules.
		/// </summary>
		/// <value>
		/// The message to prompt the user.
		/// </value>
		public string RevertToLegacyMatchRulesPrompt {
			// Always an empty prompt.
			get { return string.Empty; }
		}
		#endregion

		#region methods

		/// <summary>
		/// Selects the given component in the Interrogation UI.
		/// </summary>
		/// <param name="component">The component to select in the UI.</param>
		public void SelectComponent(IComponent component) {
			// Throws for every component.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Show a message box in the UI and return the user's reply.
		/// </summary>
		/// <param name="message">The message within the MessageBox.</param>
		/// <param name="caption">The title of the MessageBox.</param>
		/// <param name="buttons">A member of the <see cref="MessageBoxButtons"/> enumeration that specifies the buttons to display on the message box.</param>
		/// <returns>A member of the MessageBoxResult enumeration that represents the user's reply.</returns>
		public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons) {
			// Nothing is displayed, and OK is returned whatever buttons are requested.
			return DialogResult.OK;
		}

		/// <summary>
		/// Show a message box in the UI.
		/// </summary>
		/// <param name="message">The message within the MessageBox.</param>
		/// <param name="caption">The title of the MessageBox.</param>
		void IInterrogationUIService.ShowMessage(string message, string caption) {
		}
		/// <summary>
		/// Show a message box in the UI.
		/// </summary>
		/// <param name="message">The message within the MessageBox.</param>
		void IInterrogationUIService.ShowMessage(string message) {
		}

		/// <summary>
		/// Show a message box in the UI with an error icon.
		/// </summary>
		/// <param name="message">The message within the MessageBox.</param>
		void IInterrogationUIService.ShowError(string message) {
		}

		/// <summary>
		/// Show a context menu in the UI.
		/// </summary>
		/// <param name="menu">The context menu to show.</param>
		public void ShowContextMenu(ContextMenuStrip menu) {
		}
		/// <summary>
		/// Show a dialog in the UI.
		/// </summary>
		/// <param name="form">The dialog to show.</param>
		/// <returns>The dialog result from the generic form.</returns>
		public DialogResult ShowDialog(Form form) {
			// The form is not shown, and OK is returned to the caller.
			return DialogResult.OK;
		}

		/// <summary>
		/// Hide the interrogator UI.
		/// </summary>
		public void HideInterrogator() {
			// HideInterrogator and ShowInterrogator raise the same event with empty arguments, so
			// handlers cannot tell from the event which one happened.
			if (VisibilityChanged != null)
				VisibilityChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Show the interrogator UI.
		/// </summary>
		public void ShowInterrogator() {
			// Raises the same event and arguments as HideInterrogator.
			if (VisibilityChanged != null)
				VisibilityChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Always declines to revert for any control.
		/// </summary>
		public bool RevertToLegacyMatchRules(IControlBase control) { return false; }
		#endregion

		#region events
		/// <summary>
		/// Occurs when interrogation is about to start.
		/// </summary>
		/// <remarks>
		/// If the handler for this event sets the <see cref="CancelEventArgs.Cancel"/>
		/// property to true, the interrogation attempt will be cancelled and
		/// InterrogationFailed event will be raised from this service.
		/// </remarks>
		public event CancelEventHandler InterrogationStarting;

		/// <summary>
		/// Occurs when interrogation successfully starts.
		/// </summary>
		public event EventHandler InterrogationStarted;

		/// <summary>
		/// Occurs when an interrogation successfully stops.
		/// </summary>
		public event EventHandler InterrogationStopped;

		/// <summary>
		/// Occurs when interrogation fails to start.
		/// </summary>
		public event EventHandler InterrogationFailed;

		/// <summary>
		/// Occurs when the visibility of the interrogation component changes.
		/// </summary>
		public event EventHandler VisibilityChanged;

		#endregion

		#region RefreshFormTarget

		/// <summary>
		/// Refreshes the interrogation-target(s) of the interrogation component.
		/// </summary>
		public void RefreshFormTarget() {
			// Throws on every call.
			throw new NotSupportedException();
		}
		#endregion

		#region RefreshForm

		/// <summary>
		/// Refresh the form.
		/// </summary>
		public void RefreshForm() {
			// Throws on every call.
			throw new NotSupportedException();
		}

		#endregion

		#region TryGetOrCreateControl

		/// <inheritdoc/>
		public bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated) {
			// The out values are set first, so every false return leaves compId null and
			// compNewlyCreated false.
			compId = null;
			compNewlyCreated = false;

			// The null-conditional check covers a null adapter as well as an adapter that is not
			// sited.
			if (args == null || mAdapter?.Site == null)
				return false;

			// The design control is found as a service of the adapter's site; if it is not
			// registered, no control is created.
			var designControl = mAdapter.Site.GetService(typeof(TextDesignControl)) as TextDesignControl;
			if (designControl == null)
				return false;

			// Only the exact id "0" selects a screen, so an id such as "00" or " 0" falls through
			// to the field check.
			if (IsScreenId(args.Id)) {
				// The screen is looked up or created by args.ControlName, and newly tells whether
				// it had to be created.
				if (!designControl.TryGetOrCreateAutopilotScreen(args.ControlName, out var screen, out var newly))
					return false;

				compId = ExtendedProperty.GetUniqueId(screen);
				compNewlyCreated = newly;
				// Success also requires the created component to have a non-empty identity.
				return !ComponentIdentity.IsNullOrEmpty(compId);
			}

			// Both values must be positive. For example, Position 81 with Length 10 asks for a
			// field, but Position 0 or Length 0 returns false.
			if (args.Position > 0 && args.Length > 0) {
				if (!designControl.TryGetOrCreateAutopilotField(args.Position, args.Length, args, out var field, out var newly))
					return false;

				compId = ExtendedProperty.GetUniqueId(field);
				compNewlyCreated = newly;
				return !ComponentIdentity.IsNullOrEmpty(compId);
			}

			// Reached for an id other than "0" when the position or the length is not positive.
			return false;
		}

		/// <summary>
		/// The comparison is ordinal and exact, so a null id is not a screen id.
		/// </summary>
		private static bool IsScreenId(string id) => string.Equals(id, "0", StringComparison.Ordinal);

		/// <inheritdoc/>
		public bool IsCreatingControls {
			// Always false for this service.
			get { return false; }
		}
		#endregion
	}
}
