namespace Torrovio.Core.Environments
{
    using System.Collections.Generic;
    using global::RaltaRix.Design;

    public static class EnvironmentConsts
    {
        /// <summary>
        /// The project file that holds the environments and their overrides (the name the upgrade writes it under).
        /// </summary>
        public const string ENVIRONMENTS_FILE = "Environment overrides.pOverrides";
    }

    /// <summary>
    /// The content of the environments file: each environment with the property values it overrides.
    /// </summary>
    public class EnvironmentOverrideModel
    {
        public List<EnvironmentInformation> Environments { get; set; } = new List<EnvironmentInformation>();
    }

    public class EnvironmentInformation
    {
        public ComponentIdentity Id { get; set; }

        public string Name { get; set; }

        public List<EnvironmentOverride> Overrides { get; set; } = new List<EnvironmentOverride>();
    }

    /// <summary>
    /// One property of one component set to another value while its environment is active.
    /// </summary>
    public class EnvironmentOverride
    {
        public ComponentIdentity ComponentId { get; set; }

        public string DesignComponentName { get; set; }

        public string ComponentName { get; set; }

        public string PropertyName { get; set; }

        public string ValueText { get; set; }
    }
}
