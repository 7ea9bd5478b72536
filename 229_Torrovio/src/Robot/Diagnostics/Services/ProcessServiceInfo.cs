/*
 * Describes the process diagnostics service for the UI, with its display text, icon and flag;
 * ServiceInfoContainer loads the process service assembly when this Type is requested.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Robot.Diagnostics.Services.Utilities.Process;

namespace Torrovio.Robot.Diagnostics.Services
{
    class ProcessServiceInfo : BaseServiceInfo
    {
        public ProcessServiceInfo()
        {
            // Lists Dump Wizard as this service's utility; UtilityService routes a utility to the
            // service whose list holds it.
            Utilities.Add(new DumpWizardUtilityInfo());
        }

        public override Type Type => typeof(IProcessService);

        public override string Flag => ServiceOptions.ServiceName.ProcessService.ToString();

        public override string Name => "Process Tools";

        public override string ShortName => "Process";

        public override string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Process_64x.png";

        public override string Description => "Capture process memory dumps by ID or Name. View running processes and see which are injected by Torrovio. Dump hung processes.";
    }
}
