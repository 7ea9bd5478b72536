namespace Torrovio.LegacyUpgrade.Shared
{
    /// <summary>
    /// Options of one legacy upgrade. A step runs when <see cref="RunAll"/> is set or when the flag its
    /// OptionsFlag names is set (the steps read their flag by name).
    /// </summary>
    public class UpgradeOptions
    {
        /// <summary>The legacy solution file to upgrade.</summary>
        public string SolutionFile { get; set; }

        /// <summary>The directory the upgraded project is written to.</summary>
        public string ProjectDirectory { get; set; }

        /// <summary>The project of the solution to upgrade; required when the solution holds more than one.</summary>
        public string MainProject { get; set; }

        public bool RunAll { get; set; }

        public bool UseAssets { get; set; }

        public bool DoNotShowLog { get; set; }

        public bool ShowLogOnErrorsOnly { get; set; }

        /// <summary>When set, the project written by the steps is not passed to the project upgrade service.</summary>
        public bool NoUpgrade { get; set; }

        public bool DisableProductVersionCheck { get; set; }

        #region Step flags

        public bool Transform { get; set; }
        public bool Encryption { get; set; }
        public bool AddProjectSettings { get; set; }
        public bool AddGlobals { get; set; }
        public bool AddDependencies { get; set; }
        public bool AddEnvironmentOverrides { get; set; }
        public bool StartAtRuntime { get; set; }
        public bool LegacyVariablesUpgrade { get; set; }
        public bool VariablesUpgrade { get; set; }
        public bool UpdateEntryExitParameter { get; set; }
        public bool UpdateLabelParameter { get; set; }
        public bool LinkPortName { get; set; }
        public bool RuntimeUpgrade { get; set; }
        public bool UpdateDateTimeUtils { get; set; }
        public bool UpdateStringUtils { get; set; }
        public bool UpdateTimeSpanUtils { get; set; }
        public bool UpdateFileUtils { get; set; }
        public bool UpdateAsoManager { get; set; }
        public bool AutomationExecuteUpgrade { get; set; }
        public bool JumpHostUpgrade { get; set; }
        public bool UpdateMessageManifest { get; set; }
        public bool UpdateStartMyDay { get; set; }
        public bool UpdateDocumentOcr { get; set; }
        public bool UpdateInteractionFramework { get; set; }
        public bool UpdateCitrixContext { get; set; }
        public bool UpdateComponentProperties { get; set; }
        public bool UpdateScripts { get; set; }
        public bool UpdateXmlDocumentComponents { get; set; }
        public bool CleanUpItems { get; set; }
        public bool AssemblyReferencesCleanup { get; set; }
        public bool UpdateAdapterProperties { get; set; }
        public bool UpdateLegacyLoop { get; set; }
        public bool UpdateLogControllers { get; set; }
        public bool UpdateRobotInspector { get; set; }
        public bool UpdateOracleClient { get; set; }

        #endregion
    }
}
