namespace Torrovio.Core.Environments
{
    using global::RaltaRix.Design;

    /// <summary>
    /// Holds which environment (a set of overrides from the project's environments file) is active.
    /// </summary>
    public interface IActiveEnvironmentService
    {
        event ComponentIdentityEventHandler ActiveEnvironmentChanged;

        ComponentIdentity GetActiveEnvironment();

        string GetActiveEnvironmentName();

        void SetActiveEnvironment(ComponentIdentity environmentId);

        void SetActiveEnvironment(string environmentName);
    }
}
