using System;
using Torrovio.RaltaRix;

namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// The folder the deploy dialog deploys into: the one last used in the session, at first the user's documents.
/// </summary>
[Service(typeof(IDeploymentPathManager), ServiceType.Singleton, SupportedContainers.Studio)]
public class DeploymentPathManager : IDeploymentPathManager
{
    public string DeployPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
}
