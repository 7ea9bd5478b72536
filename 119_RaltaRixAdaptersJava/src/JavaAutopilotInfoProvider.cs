/*
 * Supplies autopilot data for Java targets by building on the Windows adapter's provider. Control
 * models arrive as JSON text from a virtual control container and are deserialized. Any other
 * target, or an empty string, yields an empty model, so callers never get null. The control type
 * configuration comes from the Windows adapter's configuration service and is kept after the first
 * successful load.
 */
using RaltaRix.Adapters.Virtual;
using Torrovio.RaltaRix.Models.Application;
using Newtonsoft.Json;
using RaltaRix.Adapters.Windows;
using RaltaRix.Utils.Extensions;

using Torrovio.RaltaRix.Models.ControlTypes;

namespace RaltaRix.Adapters.Java
{
    public class JavaAutopilotInfoProvider : VirtualAutopilotInfoProvider
    {
        /// <summary>
        /// Cache for GetControlTypeConfig. It stays null after a failed load, so the next call
        /// tries to load again.
        /// </summary>
        private ITechnologyControlTypeConfig mTechnologyControlTypeConfig;
        public JavaAutopilotInfoProvider(WindowsAdapter windowsAdapter)
            : base(windowsAdapter)
        {
        }

        protected override ControlModel BuildControlModel(ITarget target, ControlModel topLevelControl, ref int elementReferenceId)
        {
            if (target is VirtualControlContainer virtualControlContainer)
            {
                // The container produces the model as a JSON string, and that string is the only
                // source used here. elementReferenceId is left unchanged by this method.
                string jString = virtualControlContainer.GetControlModel();

                if (!string.IsNullOrEmpty(jString))
                {
                    // The null-forgiving operator assumes that non-empty JSON always describes a
                    // model.
                    return JsonConvert.DeserializeObject<ControlModel>(jString)!;
                }
            }

            // Return a default control model, which will
            // be used in place of null in the callers.
            return new ControlModel();
        }

        /// <summary>
        /// This will get the Windows control type configuration file, the content of which will show up in the application auto-pilot
        /// toolbox. Because the Java adapter is childed off the Windows adapter, this brings in the Windows
        /// toolbox content. The configuration is loaded once and then cached.
        /// </summary>
        public override ITechnologyControlTypeConfig? GetControlTypeConfig()
        {
            if (mTechnologyControlTypeConfig is null)
            {
                var configurationService = this.WindowsAdapter.Site!.GetService<Torrovio.Shared.IConfigurationService>(true)!;
                // If Load reports failure, null is stored and returned, and the null check above
                // allows a retry on the next call.
                mTechnologyControlTypeConfig = configurationService.Load(out WindowsTechnologyControlTypeConfig? autoPilotControls)
                    ? autoPilotControls
                    : null;
            }

            return mTechnologyControlTypeConfig;
        }
    }
}
