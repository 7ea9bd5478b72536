/*
 * Loads and saves the position and window state of the interrogation form through a settings
 * manager, registering itself as the settings provider named "InterrogationForm".
 * GetFormInformation registers the provider and rebuilds a FormInformation from the values it gets
 * back. SetFormInformation keeps the form's current values and asks the manager to save, and
 * GetSettings turns those kept values into a dictionary. Position is never stored or restored for
 * a maximized window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RaltaRix;
using RaltaRix.Adapters.Design;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(IInterrogationFormSettingsService), ServiceType = ServiceType.DesignComponent, SupportedContainers = SupportedContainers.Designer)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    public class InterrogationFormSettingsService : IInterrogationFormSettingsService, ISettingsProvider
    {
        #region Constants ..................................

        private const string INTERROGATION_FORM = "InterrogationForm";
        protected const string WINDOW_STATE = "WindowState";
        protected const string LEFT = "Left";
        protected const string TOP = "Top";

        #endregion

        #region Members ....................................

        private readonly ISettingsManager mSettingsManager;
        /// <summary>
        /// Set by SetFormInformation; while it is null, GetSettings reports no settings.
        /// </summary>
        private FormInformation mFormInfo;

        #endregion

        #region Constructor ................................

        public InterrogationFormSettingsService(
            ISettingsManager settingsManager)
        {
            this.mSettingsManager = settingsManager;
        }

        #endregion

        #region IInterrogationFormSettingsService Members ..

        public FormInformation GetFormInformation()
        {
            var formInfo = new FormInformation();

            var initialValues = this.mSettingsManager.RegisterProvider(this);
            // With nothing stored yet, only Top is set, to the bottom of the work area; all other
            // fields keep their defaults.
            if (initialValues == null)
            {
                formInfo.Top = SystemParameters.WorkArea.Bottom;
                return formInfo;
            }

            var windowState = WindowState.Normal;

            if (initialValues.ContainsKey(WINDOW_STATE))
            {
                var stateValue = initialValues[WINDOW_STATE] as string;

                // Enum.TryParse resets windowState to Normal on failure, so an unparsable or
                // non-string value is traced as an error and the form keeps its default state
                // instead.
                if (stateValue != null && Enum.TryParse(stateValue, out windowState))
                {
                    formInfo.WindowState = windowState;
                }
                else
                {
                    Diagnostic.TraceError(ShellLoggerConsts.SHELL, "Error: invalid type for WindowState setting");
                }

                // Re-reads the state from formInfo so the maximized check below uses the value
                // actually applied, not what TryParse left behind.
                windowState = formInfo.WindowState;
            }

            // Do not load values if window state is maximized
            if (windowState != WindowState.Maximized)
            {
                if (initialValues.ContainsKey(LEFT))
                {
                    // The unboxing casts need the stored Left and Top to be doubles; a value of
                    // any other type throws InvalidCastException.
                    formInfo.Left = (double)initialValues[LEFT];
                }

                if (initialValues.ContainsKey(TOP))
                {
                    formInfo.Top = (double)initialValues[TOP];
                }
            }

            return formInfo;
        }

        public void SetFormInformation(FormInformation formInfo)
        {
            this.mFormInfo = formInfo ?? throw new ArgumentNullException(nameof(formInfo));
            this.mSettingsManager.Save();
        }

        #endregion

        #region ISettingsProvider Members ..................

        public string Name
        {
            get
            {
                return INTERROGATION_FORM;
            }
        }

        public IDictionary<string, object> GetSettings()
        {
            if (this.mFormInfo == null)
            {
                return null;
            }

            var dictionary = new Dictionary<string, object>();

            // A minimized window is stored as normal
            dictionary[WINDOW_STATE] = this.mFormInfo.WindowState == WindowState.Minimized ? WindowState.Normal : this.mFormInfo.WindowState;

            // Do not save values if window state is maximized
            if (this.mFormInfo.WindowState != WindowState.Maximized)
            {
                // Example: a Normal window at Left 120, Top 80 stores all three entries, while a
                // Maximized one stores only WindowState, which matches GetFormInformation ignoring
                // Left and Top for that state.
                dictionary[LEFT] = this.mFormInfo.Left;
                dictionary[TOP] = this.mFormInfo.Top;
            }

            return dictionary;
        }

        #endregion
    }
}
