/*
 * Describes the environment diagnostics service for the diagnostics UI; its Type is the interface
 * that ServiceInfoContainer maps to the environment service assembly and then resolves from the DI
 * container.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Robot.Diagnostics.Services.Utilities.Environment;

namespace Torrovio.Robot.Diagnostics.Services
{
    class EnvironmentServiceInfo : BaseServiceInfo
    {
        public EnvironmentServiceInfo()
        {
            // Registers the assembly and image analyzers as this service's utilities;
            // UtilityService finds the service that owns a utility by searching these lists.
            Utilities.Add(new AssemblyAnalyzerUtilityInfo());
            Utilities.Add(new ImageAnalyzerUtilityInfo());
        }

        public override Type Type => typeof(IEnvironmentService);

        public override string Flag => ServiceOptions.ServiceName.EnvironmentService.ToString();

        public override string Name => "Environment Explorer";

        public override string ShortName => "Environment";

        public override string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Environment_64x.png";

        public override string Description => "Run diagnostics and collect information about the system/environment and Torrovio Robotics products such as Sync Engine.";
    }
}
