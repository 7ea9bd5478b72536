using System.Diagnostics.CodeAnalysis;
using CommandLine;

namespace Torrovio.ServerDeploy
{
    /// <summary>
    /// Options used with the server deploy command.
    /// </summary>

    [ExcludeFromCodeCoverage]
    public class ServerDeployOptions
    {
        [Option('p', "package", Required = true, HelpText = "Full path to deployment package file.")]
        public string DeploymentPackage { get; set; }

        [Option('c', "comment", Required = false, HelpText = "Deployment comment.")]
        public string Comment { get; set; }
    }
}
