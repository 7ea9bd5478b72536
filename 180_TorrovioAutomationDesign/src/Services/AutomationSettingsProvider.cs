/*
 * Saves and restores an automation view's document position and scale through the workspace
 * settings manager. Register stores the id and view, registers this object as a provider, and
 * applies any settings the manager returns. GetSettings reads the view's current values back under
 * the same keys. Register must run first, because Id and AutomationView stay null until then and
 * GetSettings reads from the view. Unregister detaches the provider.
 */
using System.Collections.Generic;
using System.Drawing;

using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

using RaltaRix.Automation.Design;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IAutomationSettingsProvider), ServiceType.Transient, SupportedContainers.Studio)]
    public class AutomationSettingsProvider : IAutomationSettingsProvider, IWorkspaceSettingsProvider
    {
        /// <summary>
        /// These keys are used both when saving and when restoring, so renaming one makes values
        /// stored under the old key unreadable.
        /// </summary>
        protected internal const string DOC_POSITION_X = "X";
        protected internal const string DOC_POSITION_Y = "Y";
        protected internal const string DOC_SCALE = "DocScale";

        private readonly IWorkspaceSettingsManager mWorkspaceSettingsManager;
        private readonly ITypeConversionService mTypeConversionService;

        private string mId;
        private IAutomationView mAutomationView;

        public string Name { get; } = "AutomationDesigner";

        public AutomationSettingsProvider(IWorkspaceSettingsManager workspaceSettingsManager, ITypeConversionService typeConversionService)
        {
            this.mWorkspaceSettingsManager = workspaceSettingsManager;
            this.mTypeConversionService = typeConversionService;
        }

        public string Id => this.mId;

        public IAutomationView AutomationView => this.mAutomationView;

        public void Register(string id, IAutomationView automationView)
        {
            if (string.IsNullOrEmpty(id))
                throw new System.ArgumentNullException(nameof(id));

            if (automationView == null)
                throw new System.ArgumentNullException(nameof(automationView));

            this.mId = id;
            this.mAutomationView = automationView;

            // Registration happens before any values are applied. A null result means nothing is
            // stored, and the view is left untouched.
            IDictionary<string, object> settings = this.mWorkspaceSettingsManager.RegisterProvider(this);

            if (settings == null)
                return;

            // A missing coordinate defaults to 0, so the position is always set once any settings
            // exist. Scale is changed only when DocScale is stored.
            float x = 0;
            float y = 0;

            if (settings.TryGetValue(DOC_POSITION_X, out var xSetting))
                x = this.mTypeConversionService.Convert<float>(xSetting);

            if (settings.TryGetValue(DOC_POSITION_Y, out var ySetting))
                y = this.mTypeConversionService.Convert<float>(ySetting);

            this.AutomationView.UpdateDocPosition(new PointF(x, y));

            if (settings.TryGetValue(DOC_SCALE, out var docScale))
            {
                var docScaleValue = this.mTypeConversionService.Convert<float>(docScale);
                this.AutomationView.UpdateDocScale(docScaleValue);
            }
        }

        public void Unregister()
        {
            this.mWorkspaceSettingsManager.UnregisterProvider(this);
        }

        #region IWorkspaceSettingsProvider Implementation
        /// <summary>
        /// The id passed to Register, or null before Register is called.
        /// </summary>
        public string DesignerId => this.Id;

        /// <summary>
        /// Get-only and never assigned in this class, so it always reads false.
        /// </summary>
        public bool SaveDesignerState { get; }

        public IDictionary<string, object> GetSettings()
        {
            PointF docPosition = this.AutomationView.GetDocPosition();

            // Values are stored as floats and turned back into floats with Convert<float> in
            // Register.
            var settings = new Dictionary<string, object>
                {
                    {DOC_POSITION_X, docPosition.X},
                    {DOC_POSITION_Y, docPosition.Y},
                    {DOC_SCALE, this.AutomationView.GetDocScale()}
                };

            return settings;
        }
        #endregion
    }
}
