/*
 * Supplies the fixed metadata of the image analyzer utility, one of the two utilities
 * EnvironmentServiceInfo registers: interface type, flag, names, icon URI, description and
 * UtilityType.
 */
using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities;
using Torrovio.Diagnostics.Common.Services.Utilities.Environment;

namespace Torrovio.Robot.Diagnostics.Services.Utilities.Environment
{
    class ImageAnalyzerUtilityInfo : IUtilityInfo
    {
        public System.Type Type => typeof(IImageAnalyzerUtility);

        /// <summary>
        /// The flag is a lower camel case identifier, unlike the service flags, which are enum
        /// member names such as EnvironmentService.
        /// </summary>
        public string Flag => "imageAnalyzer";

        public string Name => "Image Analyzer";

        public string ShortName => "Image";

        public string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Image_Analyzer_64x.png";

        public string Description => "Finds all installed Torrovio Products and reads all their related environment variables. Validates the cache folders for Sync Engine.";

        public UtilityType UtilityType => UtilityType.ImageAnalyzer;
    }
}
