/*
 * Declares the shared contracts of the studio: service interfaces for designers, projects, files,
 * dialogs, settings, commands and the autopilot feature, together with the enums and typed
 * event-handler delegates those services use. Nothing here has behaviour; every member is a
 * signature, so callers depend only on these shapes. Commands flow from a CommandType to an
 * ICommandInvoker, and ICommandContextService holds the current invoker. The designer lifecycle is
 * announced through the events on IDesignerIndexService, using the delegates declared here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Messages;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Four separate checks, two on components and two on member descriptors, so an implementer
    /// answers each question on its own.
    /// </summary>
    public interface ISensitiveDataVerifier
    {
        #region Methods

        bool IsSensitive(IComponent component);
        bool IsSensitive(MemberDescriptor memberDescriptor);
        bool IsInherentlySensitive(IComponent component);
        bool IsExtendedSensitiveProperty(MemberDescriptor memberDescriptor);

        #endregion
    }

    /// <summary>
    /// Values are implicit: SaveAll is 0, New is 19, and inserting a member shifts every later
    /// value.
    /// </summary>
    public enum CommandType
    {
        SaveAll,
        CloseAll,
        Open,
        CloseWorkspace,
        SelectAll,
        Delete,
        Rename,
        Cut,
        Copy,
        Paste,
        Undo,
        Redo,
        OpenFolderInFileExplorer,
        CopyFullPath,
        DeployAsset,
        AddAsset,
        UpdateAsset,
        RunAnalysis,
        UpdateLegacyUnitTests,
        New,
    }

    /// <summary>
    /// IsCommandSupported lets a caller test a CommandType before calling InvokeCommand with it.
    /// </summary>
    public interface ICommandInvoker
    {
        bool IsCommandSupported(CommandType command);

        void InvokeCommand(CommandType command);
    }

    public interface IApplicationStartupService
    {
        event EventHandler Initialized;
    }

    public interface IOptionsService
    {
        event EventHandler? OptionsChanged;
    }

    /// <summary>
    /// Each handler takes the sender plus one specific event-args type, and the services below
    /// declare their events with these delegates.
    /// </summary>
    public delegate void DesignerInitializedFileInformationEventHandler(object sender, DesignerInitializedFileInformationEventArgs e);

    public delegate void DesignerClosedFileInformationEventHandler(object sender, DesignerClosedFileInformationEventArgs e);

    public delegate void FileDescriptionChangedEventHandler(object sender, FileDescriptionChangedEventHandlerArgs args);

    public delegate void FileInformationEventHandler(object sender, FileInformationEventArgs e);

    public delegate void FileSelectedEventHandler(object sender, FileSelectedEventArgs e);

    public delegate void DependentFileInformationEventHandler(object sender, DependentFileInformationEventArgs e);

    public delegate void AssetEventHandler(object sender, AssetEventArgs e);

    public delegate void DesignerChangedFileInformationEventHandler(object sender, DesignerChangedFileInformationEventArgs e);

    public delegate void DesignerSavedFileInformationEventHandler(object sender, DesignerSavedFileInformationEventArgs e);

    public delegate void FileRenamedEventHandler(object sender, FileRenamedEventArgs e);

    public delegate void ContainerFileInformationEventHandler(object sender, ContainerFileEventArgs e);

    public delegate void CancellableFileInformationEventHandler(object sender, CancellableFileInformationEventArgs e);

    public delegate void CancellableAssetEventHandler(object sender, CancellableAssetEventArgs e);

    public delegate void CancellableContainerEventHandler(object sender, CancellableContainerEventArgs e);

    /// <summary>
    /// The second overload adds a params list of validCharacters, so callers can pass any number of
    /// characters inline.
    /// </summary>
    public interface IFileNamingRulesService
    {
        #region Methods

        bool IsValidName(string name);
        bool IsValidName(string name, params char[] validCharacters);

        #endregion
    }

    /// <summary>
    /// Exposes the current ShellState together with a StateChanged event, so a consumer can read
    /// the state once and then follow changes.
    /// </summary>
    public interface IStateChangeService
    {
        event StateChangeEventHandler? StateChanged;
        ShellState State { get; }
    }

    /// <summary>
    /// Treats a method call as a custom type descriptor. Parameter values are read and written
    /// either by position or by name, the result has its own setter, and Instance holds an optional
    /// component.
    /// </summary>
    public interface IMethodDescriptor : ICustomTypeDescriptor
    {
        IComponent? Instance { get; set; }

        object? GetValue(int paramIndex);
        object? GetValue(string paramName);
        void SetValue(int paramIndex, object? value);
        void SetValue(string paramName, object? value);
        void SetResultValue(object? value);
    }

    public interface INewAutomationDialogService
    {
        #region Methods

        /// <summary>
        /// Returns a nullable model, so callers must handle a prompt that produces no result.
        /// </summary>
        NewFileModel? PromptForNewAutomation(string targetName, string directory, bool scoped);
        #endregion
    }

    public interface INewFileDialogService
    {
        #region Methods

        string? PromptForNewFileName(string id, string directory);
        string? PromptForNewFileName(string id, string directory, bool scoped);
        /// <summary>
        /// Returns the chosen name and hands back an id through the out parameter; the name may be
        /// null.
        /// </summary>
        string? PromptForMoreFiles(string directory, out string id);
        string? PromptForApplicationWizard();

        #endregion
    }

    public interface IRenameFileDialogService
    {
        #region Methods

        void Rename(string path);

        #endregion
    }

    /// <summary>
    /// Handlers and messages are typed only by the type argument T. RegisterHandler returns an
    /// Action&lt;T&gt;, the same type that UnregisterHandler takes.
    /// </summary>
    public interface IEventAggregator
    {
        #region Methods

        Action<T> RegisterHandler<T>(Action<T> handler);
        void UnregisterHandler<T>(Action<T> handler);
        void SendMessage<T>(T message);
        void PostMessage<T>(T message);

        #endregion
    }

    public interface IExplorerSelectionProvider
    {
        event EventHandler? SelectionChanged;

        bool IsSelected();
    }

    public interface ILegacyUnitTestsUpdateWindowService
    {
        void Show();
    }

    /// <summary>
    /// GlobalCommandsPaused reports the state that PauseGlobalCommands and ResumeGlobalCommands
    /// switch between.
    /// </summary>
    public interface IGlobalCommandController
    {
        #region Properties

        bool GlobalCommandsPaused { get; }

        #endregion
        #region Methods

        void PauseGlobalCommands();
        void ResumeGlobalCommands();

        #endregion
    }

    /// <summary>
    /// Container and Data are read-only here, and Initialize is the only member that takes them, so
    /// implementations receive both there. Data is nullable, so it can be read before Initialize
    /// has run.
    /// </summary>
    public interface IContentProviderViewModel : IDisposable
    {
        #region Properties

        IDIContainer Container { get; }
        string Id { get; }
        object? Data { get; }

        #endregion
        #region Methods

        void Initialize(IDIContainer container, object data);

        #endregion
    }

    /// <summary>
    /// Read-only settings with three save methods. The three confidence thresholds and the two
    /// page-transition waits are plain ints, and colours come in highlight and text pairs for
    /// Windows, web and text applications.
    /// </summary>
    public interface IAutopilotConfigurationService
    {
        #region Properties

        bool IsEnabled { get; }
        string? Model { get; }
        ConfirmationVerbosity ConfirmationVerbosity { get; }
        int HighConfidenceThreshold { get; }
        int MediumConfidenceThreshold { get; }
        int LowConfidenceThreshold { get; }
        int PageTransitionEventWait { get; }
        int PageTransitionMaxWait { get; }
        Color WindowsApplicationHighlightColor { get; }
        Color WebApplicationHighlightColor { get; }
        Color TextApplicationHighlightColor { get; }
        Color WindowsApplicationTextColor { get; }
        Color WebApplicationTextColor { get; }
        Color TextApplicationTextColor { get; }

        #endregion
        #region Methods

        void SaveModel(string? model);
        void SaveOptionsConfiguration(AutopilotOptionsModel options);
        void SaveHighlightColorsConfiguration(AutopilotHighlightColorsModel colors);

        #endregion
    }

    /// <summary>
    /// The values are explicit, so reordering members keeps them, and only 1, 5 and 10 map to named
    /// members.
    /// </summary>
    public enum ConfirmationVerbosity
    {
        Low = 1,
        Medium = 5,
        High = 10
    }

    /// <summary>
    /// RegisterProvider returns a string-keyed dictionary of nullable values, the same shape that
    /// ISettingsProvider.GetSettings returns.
    /// </summary>
    public interface ISettingsManager
    {
        #region Properties

        int ProviderCount { get; }
        #endregion
        #region Methods

        IDictionary<string, object?> RegisterProvider(ISettingsProvider provider);
        void Save();

        #endregion
    }

    public interface ISettingsProvider
    {
        #region Properties

        string Name { get; }
        #endregion
        #region Methods

        IDictionary<string, object?> GetSettings();

        #endregion
    }

    /// <summary>
    /// Only two distinct values exist, 0 and 1. The aliases compare equal to Content and
    /// Properties, so one switch cannot use both names of a pair as case labels.
    /// </summary>
    public enum ExplorerControlContentType
    {
        Content,
        Properties,
        // the names the studio's own explorer views give the same two kinds
        ExplorerView = Content,
        ExplorerPropertyView = Properties
    }

    /// <summary>
    /// ChangeContext accepts null, so the current Context can be cleared, and ContextChanged lets
    /// listeners follow each switch.
    /// </summary>
    public interface ICommandContextService
    {
        event EventHandler? ContextChanged;
        ICommandInvoker? Context { get; }

        void ChangeContext(ICommandInvoker? context);
    }

    public interface IPickTypeWindowService
    {
        Type? ShowPickTypeWindow(PickTypeFilterModel filter);
    }

    /// <summary>
    /// Description lookup by path may return null, and FileDescriptionChanged announces updates
    /// using the typed delegate declared above.
    /// </summary>
    public interface IFileInformationService
    {
        string? GetFileDescription(string path);

        void SetFileDescription(string path, string description);

        event FileDescriptionChangedEventHandler FileDescriptionChanged;
    }

    public interface IAutopilotService
    {
        #region Properties

        bool IsEnabled { get; }
        #endregion
        #region Methods

        void ShowWindow(bool restore = true);

        void SaveWindowPosition();

        #endregion
    }

    public interface IDebuggerToolsDisplayService
    {
        void ShowDebuggerToolsView();
    }

    /// <summary>
    /// BeginLock and EndLock are separate calls, and LockChanged lets listeners track the lock.
    /// </summary>
    public interface IDesignerTabSelectionService
    {
        event EventHandler<LockChangedEventArgs>? LockChanged;
        void BeginLock();
        void EndLock();
    }

    /// <summary>
    /// Read-only project facts, including the deployment exclusion patterns and two Version values.
    /// </summary>
    public interface IProjectInformationService
    {
        #region Properties

        string ProjectPath { get; }
        string ProjectId { get; }
        string ProjectName { get; }
        IEnumerable<string> DeploymentExcludePatterns { get; }
        Version ProjectUpgradeVersion { get; }
        Version XmlTransformationVersion { get; }

        #endregion
    }

    public interface IProjectItemCreator
    {
        #region Methods

        /// <summary>
        /// Success is reported as a bool, and the created name comes back through an out parameter
        /// that may be null.
        /// </summary>
        bool AddFile(string templateId, string baseFileName, out string? createdFileName);

        bool AddDependentFile(string parentFilePath, string filePath);
        void AddFolder(string folderName);

        #endregion
    }

    public interface IProjectService
    {
        #region Properties

        bool IsOpen { get; }
        bool Open(string projectFile);
        /// <summary>
        /// Overload with an upgrade flag; both Open overloads report success as a bool.
        /// </summary>
        bool Open(string projectFile, bool upgrade);

        bool Close();

        #endregion
    }

    /// <summary>
    /// Designers are identified by string id throughout, with FileInformation overloads for
    /// notifying and updating. The events come in before-and-after pairs: Opening/Opened,
    /// Saving/Saved, Closing/Closed and ActiveDesignerChanging/Changed. DesignerCanClose uses the
    /// cancellable args type.
    /// </summary>
    public interface IDesignerIndexService
    {
        event SaveAllFileInformationEventHandler? DesignersSaved;
        event DesignerChangedFileInformationEventHandler? ActiveDesignerChanging;
        event DesignerChangedFileInformationEventHandler? ActiveDesignerChanged;
        event FileInformationEventHandler? DesignerOpening;
        event FileInformationEventHandler? DesignerOpened;
        event FileInformationEventHandler? DesignerSaving;
        event DesignerSavedFileInformationEventHandler? DesignerSaved;
        event CancellableFileInformationEventHandler? DesignerCanClose;
        event FileInformationEventHandler? DesignerClosing;
        event DesignerClosedFileInformationEventHandler? DesignerClosed;
        event DesignerInitializedFileInformationEventHandler? DesignerInitialized;
        event FileInformationEventHandler? DesignerChanged;

        #region Methods

        FileInformation? GetActiveDesigner();

        IEnumerable<FileInformation> GetOpenDesigners();

        IEnumerable<FileInformation> GetDirtyDesigners();

        bool AnyOpenDesigners();

        FileInformation? GetDesigner(string id);

        bool IsDesignerOpen(string id);

        bool CanOpenDesigner(string id);

        bool IsDesignerDirty(string id);

        void SetDesignerDirty(string id);

        bool IsDesignerReadOnly(string id);

        /// <summary>
        /// activate defaults to true, so a plain call opens and activates; pass false to open
        /// without activating.
        /// </summary>
        bool OpenDesigner(string id, bool activate = true);

        bool OpenDesigner(string id, string callingPath, bool activate = true);
        bool OpenDesignerByFilePath(string fileName, bool activate = true);

        bool CloseDesigner(string id);

        /// <summary>
        /// Besides the plain CloseDesigner, this overload takes a checkOpen flag and
        /// CloseDesignerWithoutSaving closes without a save; each reports a bool.
        /// </summary>
        bool CloseDesigner(string id, bool checkOpen);
        bool CloseDesignerWithoutSaving(string id);

        bool SaveDesigner(string id);

        bool SaveAllDesigners();

        void NotifyDesignerInitialized(string id, IDIContainer container);

        bool NotifyDesignerChanged(string id);

        bool NotifyDesignerChanged(FileInformation fileInfo);

        void UpdateDesigner(string id, string caption);

        void UpdateDesigner(FileInformation fileInfo, string caption);

        #endregion
    }

    public interface IProjectUpgradeReviewWindowService
    {
        #region Methods

        /// <summary>
        /// Takes two string lists, one of actions performed and one of actions still required.
        /// </summary>
        void ShowProjectUpgradeReviewWindow(IEnumerable<string> actionsPerformed, IEnumerable<string> actionsRequired);

        #endregion
    }
}
