/*
 * Brings the upgrade record stored in the project's properties in line with the upgrade verifiers
 * currently available. It always runs and initializes the properties service for ProjectPath. It
 * then reads the stored name-to-version map and builds the same kind of map from the verifiers.
 * The new map is written only when the two maps differ.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.Services;

namespace Torrovio.Upgrade.Upgraders.Finalizer;

/// <summary>
/// Finalizes the project.pProperties file.
/// </summary>
[Service(typeof(IProjectPropertiesFinalizer))]
public class ProjectPropertiesFinalizer : BaseProjectFinalizerUpgrader, IProjectPropertiesFinalizer
{
    #region Fields

    private readonly IProjectPropertiesUpgradeService mProjectPropertiesUpgradeService;
    private readonly IProjectUpgraderProvider mProjectUpgraderProvider;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructs a new project properties finalizer.
    /// </summary>
    public ProjectPropertiesFinalizer(IProjectPropertiesUpgradeService projectPropertiesUpgradeService, IProjectUpgraderProvider projectUpgraderProvider)
    {
        this.mProjectPropertiesUpgradeService = projectPropertiesUpgradeService;
        this.mProjectUpgraderProvider = projectUpgraderProvider;
    }
    #endregion

    #region Methods

    public override bool ShouldUpgrade() => true;

    public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
    {
        mProjectPropertiesUpgradeService.Initialize(this.ProjectPath);

        var existingUpgrade = mProjectPropertiesUpgradeService.GetUpgrade();

        // Keyed by verifier name, with the version as text. Two verifiers sharing a name would
        // make ToDictionary throw.
        var availableUpgrade = mProjectUpgraderProvider
            .GetUpgradeVerifiers()
            .ToDictionary(uv => uv.Name, uv => uv.Version.ToString());

        // Equal counts plus an empty Except mean both maps hold the same pairs. Stored {A: "1.0"}
        // against available {A: "1.1"} leaves (A, "1.0") in Except, so the map is replaced. Stored
        // {A} against available {A, B} gives an empty Except, so only the count check catches it.
        if (existingUpgrade.Count != availableUpgrade.Count || existingUpgrade.Except(availableUpgrade).Any())
        {
            mProjectPropertiesUpgradeService.SetUpgrade(availableUpgrade);
        }

        errors = null;
        return true;
    }
    #endregion
}
