/*
 * Describes the integration diagnostics service for the UI; its Type, IIntegrationService, is the
 * one ServiceInfoContainer maps to the integration service assembly.
 */
using System;
using Torrovio.Diagnostics.Common.Services;

namespace Torrovio.Robot.Diagnostics.Services
{
    class IntegrationServiceInfo : BaseServiceInfo
    {
        /// <summary>
        /// Adds no utilities of its own, unlike the process and environment service infos.
        /// </summary>
        public IntegrationServiceInfo() : base()
        {
        }

        public override Type Type => typeof(IIntegrationService);

        /// <summary>
        /// Evaluates to the enum member name, IntegrationService.
        /// </summary>
        public override string Flag => ServiceOptions.ServiceName.IntegrationService.ToString();

        public override string Name => "Integration Utilities";

        public override string ShortName => "Integration";

        public override string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Integration_64x.png";

        public override string Description => "Run diagnostics and collect information about the various technologies and platforms that can be integrated with Torrovio Robotics.";
    }
}
