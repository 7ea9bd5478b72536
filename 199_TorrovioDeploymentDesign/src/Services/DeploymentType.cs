namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Indicates the type of deployment.
    /// </summary>
    public enum DeploymentType
    {
        /// <summary>
        /// Project
        /// </summary>
        Project,

        /// <summary>
        /// Asset
        /// </summary>
        Asset
    }
}
