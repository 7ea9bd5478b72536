/*
 * Declares the command-line switches the product loader accepts. The CommandLine parser in
 * ProductLoaderProgram fills a single instance from the process arguments, matching names
 * case-insensitively and skipping unknown tokens, and the filled object is then handed whole to
 * the loader factory.
 */
using System;
using CommandLine;
using CommandLine.Text;

namespace Torrovio.ProductLoader
{
    public sealed class ProductLoaderOptions
    {
        [Option('p', "product", HelpText = "Product to load.")]
        public string Product { get; set; }

        [Option('f', "file", HelpText = "Manifest file name.")]
        public string FileName { get; set; }

        /// <summary>
        /// Left empty or whitespace, the version stays null when handed to the factory; any other
        /// text must pass Version.TryParse, so '2.1' is accepted while 'latest' ends the process
        /// with exit code -20.
        /// </summary>
        [Option('v', "version", HelpText = "Version to load.  If not specified latest version is loaded.")]
        public string Version { get; set; }

        [Option('e', "exe", HelpText = "Executable to load.")]
        public string ExeFile { get; set; }

        [Option('d', "package", HelpText = "Deployment package to load.  Valid only for Runtime product.")]
        public string Package { get; set; }

        [Option("environmentName", HelpText = "Deployment package environment name.  Valid only for Runtime product.")]
        public string EnvironmentName { get; set; }

        [Option("environmentId", HelpText = "Deployment package environment ID.  Valid only for Runtime product.")]
        public string EnvironmentId { get; set; }

        [Option("noPackage", HelpText = "Citrix only. Allows Loader to launch Runtime with no package specified.")]
        public bool NoPackage { get; set; }

        [Option('o', "operatorId", HelpText = "RPA Robot Operator ID (Robot Name).  Valid only for Runtime product.")]
        public string OperatorId { get; set; }

        [Option('w', "workgroup", HelpText = "RPA Robot workgroup.  Valid only for Runtime product.")]
        public string Workgroup { get; set; }

        /// <summary>
        /// Nullable so that an absent switch stays null and can be told apart from an explicit
        /// index of 0.
        /// </summary>
        [Option("robotIndex", HelpText = "RPA Robot index.  Valid only for Runtime product.")]
        public int? RobotIndex { get; set; }

        [Option('b', "basic", HelpText = "Indicates basic product loader should be used, instead of product specific loader.")]
        public bool UseBasicLoader { get; set; }

        /// <summary>
        /// The pass-through text given to the factory is cut from the raw process command line
        /// after '--args', not read from this property.
        /// </summary>
        [Option("args", HelpText = "All text after this point is passed 'as is' into loaded executable.")]
        public string Arguments { get; set; }

        [Option("noSplash", HelpText = "Splash screen will not be shown.")]
        public bool NoSplash { get; set; }
    }
}
