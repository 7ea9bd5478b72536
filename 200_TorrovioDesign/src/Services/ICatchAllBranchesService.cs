namespace Torrovio.Design.Services
{
    /// <summary>
    /// Service that will add a CatchAll branch to pipelines.
    /// </summary>
    public interface ICatchAllBranchesService
    {
        /// <summary>
        /// Processes the automations, returning true when processing reports success.
        /// </summary>
        bool ProcessAutomations();
    }
}
