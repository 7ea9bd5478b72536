/*
 * Runs the interactive upgrade flow. It asks for a legacy solution file, picks the main project
 * automatically or through a selector dialog, then shows the upgrade window and passes back that
 * window's result. Cancelling either dialog returns false and sets both out values to false and
 * null.
 */
using Torrovio.LegacyUpgrade.Shared.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared.Services;

namespace Torrovio.LegacyUpgrade.Shared.Services;

[Service(typeof(ILegacyUpgradeService), ServiceType.Singleton, supportedContainers: SupportedContainers.StudioWindowsApp)]
public class LegacyUpgradeService : ILegacyUpgradeService
{
    private readonly ISelectionDialogService mSelectionDialogService;
    private readonly IDialogService mDialogService;
    private readonly IUpgradeLauncher mUpgradeLauncher;
    private readonly IDIContainerFactory mContainerFactory;

    public LegacyUpgradeService(ISelectionDialogService selectionDialogService, IDialogService dialogService, IUpgradeLauncher upgradeLauncher, IDIContainerFactory containerFactory)
    {
        mSelectionDialogService = selectionDialogService;
        mDialogService = dialogService;
        mUpgradeLauncher = upgradeLauncher;
        mContainerFactory = containerFactory;
    }

    public bool PerformUpgrade(out string upgradedProjectPath, out bool openProject)
    {
        var solutionFile = mSelectionDialogService.GetFileName("Select 19.1 solution", null, extensions: [".sln", ".ossln"]);

        if (string.IsNullOrEmpty(solutionFile))
        {
            openProject = false;
            upgradedProjectPath = null;
            return false;
        }

        // A fresh container is created for each upgrade. The launcher is initialized with it
        // before the solution parser is resolved from it, so the parser comes from this container
        // rather than from this service's own dependencies.
        var upgradeContainer = this.mContainerFactory.CreateContainer();
        this.mUpgradeLauncher.Initialize(upgradeContainer, null, null);
        var projectName = string.Empty;
        var parser = upgradeContainer.GetInstance<ILegacySolutionParser>();
        var mainProjects = parser.GetProjectFiles(solutionFile).ToList();
        // A single project is chosen without asking. Zero or several projects open the selector,
        // which receives an empty list in the zero case.
        if (mainProjects.Count == 1)
        {
            projectName = Path.GetFileNameWithoutExtension(mainProjects.First());
        }
        else
        {
            projectName = this.mDialogService.ShowDialog<MainProjectSelectorWindow, string>(mainProjects);
            if (string.IsNullOrWhiteSpace(projectName))
            {
                openProject = false;
                upgradedProjectPath = null;
                return false;
            }
        }
        // The window receives the solution path and the project name, in that order.
        var upgradeDialogData = mDialogService.ShowDialog<UpgradeWindow, UpgradeDialogResult>(new object[] { solutionFile, projectName });

        upgradedProjectPath = upgradeDialogData.ProjectPath;
        openProject = upgradeDialogData.OpenProject;

        return upgradeDialogData.Success;
    }
}
