/*
 * Holds the parsed command-line switches for a deployment run; of these, only -p/--project is
 * required. When -a is given, ConsoleDeploymentService builds a single-component asset, unless
 * --projectAsset is also set, in which case it packages the whole project.
 */
using System.Diagnostics.CodeAnalysis;
using CommandLine;

namespace Torrovio.Deploy
{
    /// <summary>
    /// Options used with for deployment command.
    /// </summary>

    [ExcludeFromCodeCoverage]
    public class DeployOptions
    {
        [Option('p', "project", Required = true, HelpText = "Full path to project file.")]
        public string ProjectFile { get; set; }

        [Option('o', "outputDir", Required = false, HelpText = "Output directory.")]
        public string OutputDirectory { get; set; }

        [Option('d', "deployFile", Required = false, HelpText = "Name of deployment package file to create.")]
        public string PackageFileName { get; set; }

        [Option('a', "asset", Required = false, HelpText = "Deploy the specified component as an asset.")]
        public string ComponentName { get; set; }

        /// <summary>
        /// Has no short letter; it is a plain switch that is true when present and false when
        /// absent.
        /// </summary>
        [Option("projectAsset", Required = false, HelpText = "Deploy the project as an asset.")]
        public bool IsProjectAsset { get; set; }
    }
}
