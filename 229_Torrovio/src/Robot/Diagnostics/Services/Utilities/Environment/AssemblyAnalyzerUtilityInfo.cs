/*
 * Describes the assembly analyzer utility to the diagnostics UI: its utility interface type, flag,
 * display names, WPF pack-URI icon, description and UtilityType, each a fixed value.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Services.Utilities.Environment;

namespace Torrovio.Robot.Diagnostics.Services.Utilities.Environment
{
    class AssemblyAnalyzerUtilityInfo : IUtilityInfo
    {
        /// <summary>
        /// EnvironmentServiceInfo holds an instance of this class; since Equals is not overridden,
        /// UtilityService matches only that same instance, not a new one.
        /// </summary>
        public System.Type Type => typeof(IAssemblyAnalyzerUtility);

        public string Flag => "assemblyAnalyzer";

        public string Name => "Assembly Analyzer";

        public string ShortName => "Assembly";

        public string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Assembly_Analyzer_64x.png";

        public string Description => "Finds all processes that contain Torrovio Scout and verifies that their Torrovio binaries are being loaded from the expected location.";

        public UtilityType UtilityType => UtilityType.AssemblyAnalyzer;
    }
}
