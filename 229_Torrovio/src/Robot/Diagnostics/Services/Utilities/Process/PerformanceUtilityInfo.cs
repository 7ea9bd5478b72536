/*
 * Supplies fixed metadata for a process performance utility: its interface type, flag, display
 * names, pack-URI icon, description and UtilityType.Performance, all returned as constants.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Services.Utilities.Process;

namespace Torrovio.Robot.Diagnostics.Services.Utilities.Process
{
    class PerformanceUtilityInfo : IUtilityInfo
    {
        public System.Type Type => typeof(IProcessPerformanceUtility);

        /// <summary>
        /// The flag performance is a plain lower-case identifier, in the same style as the other
        /// utility flags.
        /// </summary>
        public string Flag => "performance";

        public string Name => "Performance Utility";

        public string ShortName => "Performance";

        public string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Performance_64x.png";

        public string Description => "Capture memory dumps for processes whose performance degrades over time.";
        public UtilityType UtilityType => UtilityType.Performance;
    }
}
