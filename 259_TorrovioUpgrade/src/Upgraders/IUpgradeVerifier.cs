namespace Torrovio.Upgrade.Upgraders
{
    using System;

    /// <summary>
    /// This interface represents upgrade verifier.
    /// </summary>
    /// <remarks>
    /// Upgrade verifiers are executed at end of upgrade process to scan results for potential improper upgrade process.
    /// </remarks> 
    public interface IUpgradeVerifier
    {
        /// <summary>
        /// Gets the name of the Test.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the Version of the Verifier.
        /// </summary>
        Version Version { get; }
    }
}
