/*
 * Supplies the fixed metadata of the dump wizard utility, the utility ProcessServiceInfo
 * registers, used for display and for routing to the process service.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Services.Utilities.Process;

namespace Torrovio.Robot.Diagnostics.Services.Utilities.Process
{
    class DumpWizardUtilityInfo : IUtilityInfo
    {
        /// <summary>
        /// Names the utility's interface; the owning service is found through ProcessServiceInfo's
        /// list, not through this type.
        /// </summary>
        public System.Type Type => typeof(IDumpWizardUtility);

        public string Flag => "dumpWizard";

        public string Name => "Dump Wizard";

        public string ShortName => "Dump";

        public string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Dump_Wizard_64x.png";

        public string Description => "Capture process memory dumps for common hang and crash scenarios.";

        public UtilityType UtilityType => UtilityType.DumpWizard;
    }
}
