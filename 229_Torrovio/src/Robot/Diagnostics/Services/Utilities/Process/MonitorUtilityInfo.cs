/*
 * Supplies fixed metadata for a process monitor utility: interface type IProcessMonitorUtility,
 * flag monitor, display names, pack-URI icon, description and UtilityType.Monitor.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Services.Utilities.Process;

namespace Torrovio.Robot.Diagnostics.Services.Utilities.Process
{
    class MonitorUtilityInfo : IUtilityInfo
    {
        public System.Type Type => typeof(IProcessMonitorUtility);

        public string Flag => "monitor";

        /// <summary>
        /// Name and ShortName are both Monitor, so the full and short labels read the same.
        /// </summary>
        public string Name => "Monitor";

        public string ShortName => "Monitor";

        public string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Monitor_64x.png";

        public string Description => "Capture memory dumps for processes that crash immediately on startup.";

        public UtilityType UtilityType => UtilityType.Monitor;
    }
}
