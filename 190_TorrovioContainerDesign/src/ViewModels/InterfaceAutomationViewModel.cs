/*
 * A view model for one interface automation entry in the studio designer. It shows the entry's
 * file description and entry point parameters, and lets the user open the designer, start a
 * recording or change scoped visibility. The Model setter reads the description and builds the
 * parameter list. Later changes arrive through the file description and member change events,
 * which the constructor subscribes to and Dispose removes. Initialize must run before a model is
 * assigned, because the parameter view it creates is what lets the setter do its loading work.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Container.Design.Models;
using Torrovio.Container.Design.Services;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;

namespace Torrovio.Container.Design.ViewModels;

[Service(typeof(InterfaceAutomationViewModel), ServiceType.Transient, SupportedContainers.Studio)]
public class InterfaceAutomationViewModel : BaseInterfaceMemberViewModel
{
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IRecordingController mRecordingController;
    private readonly IScopedVisibilityHelper mScopedVisibilityHelper;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileSupportService mFileSupportService;
    /// <summary>
    /// Not readonly because Dispose clears this field after unsubscribing, and the null check there
    /// then skips the second removal.
    /// </summary>
    private IFileInformationService mFileInformationService;
    private readonly IMemberService mMemberService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private IMemberChangeService mMemberChangeService;
    private InterfaceAutomationModel mModel;
    private Visibility mStartRecordingVisibility;
    private InterfaceVisibilityType mSelectedVisibilityType;

    /// <summary>
    /// The two choices offered to the view; the toggle command compares the chosen one against
    /// Model.ScopedVisibility.
    /// </summary>
    public InterfaceVisibilityType[] InterfaceVisibilityTypes { get; } = { InterfaceVisibilityType.Private, InterfaceVisibilityType.Public };

    /// <summary>
    /// Created in Initialize over ParameterModels and null until then, which makes Parameters null
    /// as well.
    /// </summary>
    private CollectionViewSource mMethodParameters;
    protected internal ObservableCollection<MethodParameterModel> ParameterModels { get; } = new();
    private string mDescription = string.Empty;

    [ExcludeFromCodeCoverage]
    public InterfaceAutomationViewModel()
    {
        // No services are injected here and Initialize has not run, so Parameters is null and the
        // Model setter stops before calling any service.
        Model = new InterfaceAutomationModel
        {
            Name = "automation",
            Id = "id",
            OwnerId = new ComponentIdentity("ownerId")
        };
    }

    public InterfaceAutomationViewModel(IEventAggregator eventAggregator, ICommandFactory commandFactory, IDesignerIndexService designerIndexService, IRecordingController recordingController,
        IScopedVisibilityHelper scopedVisibilityHelper, IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService,
        IFileInformationService fileInformationService, IMemberService memberService, IComponentDictionaryService componentDictionaryService, IMemberChangeService memberChangeService)
        : base(eventAggregator)
    {
        mDesignerIndexService = designerIndexService;
        mRecordingController = recordingController;
        mScopedVisibilityHelper = scopedVisibilityHelper;
        mWorkspaceIndexService = workspaceIndexService;
        mFileSupportService = fileSupportService;
        mFileInformationService = fileInformationService;
        mMemberService = memberService;
        mComponentDictionaryService = componentDictionaryService;
        mMemberChangeService = memberChangeService;

        // Each command wraps one of the protected internal execute and can-execute pairs defined
        // below.
        OpenCommand = commandFactory.CreateCommand(OpenExecute, OpenCanExecute);
        StartRecordingCommand = commandFactory.CreateCommand(StartRecordingExecute, StartRecordingCanExecute);
        ToggleInterfaceVisibilityTypeCommand = commandFactory.CreateCommand(ToggleScopedVisibilityTypeExecute, ToggleScopedVisibilityTypeCanExecute);

        // These handlers stay attached until Dispose removes them.
        mFileInformationService.FileDescriptionChanged += OnFileDescriptionChanged;
        mMemberChangeService.MemberChanged += OnMemberChanged;
    }

    protected override void Initialize()
    {
        // Must be first
        base.Initialize();

        // Finds the workspace file for this component so its type can decide whether the recording
        // button is shown; for SnAApplication files it is collapsed.
        var file = mWorkspaceIndexService.GetFileById(DesignComponent.Id.ToString()!);
        StartRecordingVisibility = mFileSupportService.GetFileType(file.Path) != KnownFileType.SnAApplication ? Visibility.Visible : Visibility.Collapsed;

        // Created last; until this line runs, Parameters is null and the Model setter skips
        // loading.
        mMethodParameters = new CollectionViewSource { Source = ParameterModels };
    }

    public ICommand OpenCommand { get; }
    public ICommand StartRecordingCommand { get; }
    public ICommand ToggleInterfaceVisibilityTypeCommand { get; }

    public override void Dispose()
    {
        // Each service is unsubscribed and cleared once, so calling Dispose again does nothing
        // more before the base call.
        if (mFileInformationService != null)
        {
            mFileInformationService.FileDescriptionChanged -= OnFileDescriptionChanged;
            mFileInformationService = null;
        }

        if (mMemberChangeService != null)
        {
            mMemberChangeService.MemberChanged -= OnMemberChanged;
            mMemberChangeService = null;
        }

        base.Dispose();
    }

    public InterfaceAutomationModel Model
    {
        get => mModel;
        set
        {
            mModel = value;
            RaisePropertyChanged(nameof(Model));

            // A null model raises the change and stops, leaving the description and parameters as
            // they were.
            if (mModel == null)
            {
                return;
            }

            // Before Initialize there is no parameter view, so loading is deferred.
            if (Parameters == null)
            {
                return;
            }

            SelectedVisibilityType = Model.ScopedVisibility;
            // Written to the field rather than the Description property so the value just read is
            // not written back to the file information service.
            mDescription = mFileInformationService.GetFileDescription(Model.Path);
            RaisePropertyChanged(nameof(Description));

            // Without an id the parameter list is left untouched.
            if (string.IsNullOrWhiteSpace(mModel.Id))
            {
                return;
            }

            var designComponent = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(mModel.Id), true);
            // If the entry point is not a DynamicMethodInfo, the cast yields null and the
            // parameter list is cleared without adding rows.
            var member = mMemberService.GetEntryPointMethod(designComponent) as DynamicMethodInfo;
            GetEntryPointMethodSignature(member);
        }
    }

    public InterfaceVisibilityType SelectedVisibilityType
    {
        get => mSelectedVisibilityType;
        set
        {
            mSelectedVisibilityType = value;
            RaisePropertyChanged(nameof(SelectedVisibilityType));
        }
    }

    public Visibility StartRecordingVisibility
    {
        get => mStartRecordingVisibility;
        set
        {
            mStartRecordingVisibility = value;
            RaisePropertyChanged(nameof(StartRecordingVisibility));
        }
    }

    public string Description
    {
        get => mDescription;
        set
        {
            mDescription = value;
            RaisePropertyChanged(nameof(Description));
            // Runs after the change notification and persists the new text under the model's file
            // path.
            mFileInformationService.SetFileDescription(Model.Path, Description);
        }
    }

    /// <summary>
    /// Null until Initialize creates the view source.
    /// </summary>
    public ICollectionView Parameters => mMethodParameters?.View;

    protected internal bool OpenCanExecute(object parameter)
    {
        // Opening needs a model with a non-blank id.
        return !string.IsNullOrWhiteSpace(Model?.Id);
    }

    protected internal void OpenExecute(object parameter)
    {
        mDesignerIndexService.OpenDesigner(Model.Id, Model.Path, true);
    }

    protected internal bool StartRecordingCanExecute(object parameter)
    {
        return !string.IsNullOrWhiteSpace(Model?.Id);
    }

    protected internal void StartRecordingExecute(object parameter)
    {
        // The designer is opened before recording starts for the same component id.
        mDesignerIndexService.OpenDesigner(Model.Id, Model.Path, true);
        mRecordingController.StartRecording(new ComponentIdentity(Model.Id));
    }

    protected internal bool ToggleScopedVisibilityTypeCanExecute(object parameter)
    {
        // Needs a visibility argument, a non-blank id and a non-empty owner id, because the update
        // below uses both identities.
        return parameter != null && !string.IsNullOrWhiteSpace(Model?.Id) && !ComponentIdentity.IsNullOrEmpty(Model?.OwnerId);
    }

    protected internal void ToggleScopedVisibilityTypeExecute(object parameter)
    {
        if (parameter == null)
        {
            throw new ArgumentNullException(nameof(parameter));
        }

        // Any argument that is not an InterfaceVisibilityType is rejected with an exception.
        if (parameter is not InterfaceVisibilityType visibilityType)
        {
            throw new ArgumentException($"Argument of {typeof(InterfaceVisibilityType)} is expected.");
        }

        // Choosing the visibility the model already has does nothing.
        if (visibilityType == Model.ScopedVisibility)
        {
            return;
        }

        // The helper reports whether the change was allowed; only then is the model updated.
        var canUpdate = mScopedVisibilityHelper.UpdateScopedVisibility(new ComponentIdentity(Model.Id), Model.OwnerId, visibilityType);
        if (!canUpdate)
        {
            // On refusal the selection is reset to the model's value so the view shows the
            // visibility still in effect.
            SelectedVisibilityType = Model.ScopedVisibility;
            return;
        }

        Model.ScopedVisibility = visibilityType;
    }

    /// <summary>
    /// Invoked when file description changes.
    /// </summary>
    protected internal void OnFileDescriptionChanged(object sender, FileDescriptionChangedEventHandlerArgs args)
    {
        // Events for other files, or ones carrying the description already held, are ignored so no
        // redundant notification is raised.
        if (args.Path != Model?.Path || args.Description == mDescription)
        {
            return;
        }

        mDescription = args.Description;
        RaisePropertyChanged(nameof(Description));
    }

    protected internal void OnMemberChanged(object sender, MemberChangedEventArgs e)
    {
        // Only method members whose instance child id matches this model's id rebuild the list.
        if (e.MemberInfo is not DynamicMethodInfo || e.InstanceUniqueId.ChildId.ToString() != Model?.Id)
        {
            return;
        }

        // The changed method replaces the current parameter rows.
        GetEntryPointMethodSignature(e.MemberInfo as DynamicMethodInfo);
    }

    protected internal void GetEntryPointMethodSignature(DynamicMethodInfo methodInfo)
    {
        // DeferRefresh batches the clear and adds into one view refresh; before Initialize the
        // view source is null, the using statement accepts that, and the list is rebuilt without
        // deferral.
        using (mMethodParameters?.DeferRefresh())
        {
            ParameterModels.Clear();
            if (methodInfo != null)
            {
                var parameters = methodInfo.GetParameters();
                foreach (var p in parameters)
                {
                    var aliasName = (p as DynamicParameterInfo)?.AliasName;
                    // A non-blank alias is shown instead of the declared name; for example, a
                    // parameter named x with alias Count appears as Count.
                    var parameterName = string.IsNullOrWhiteSpace(aliasName) ? p.Name : aliasName;
                    ParameterModels.Add(new MethodParameterModel
                    {
                        ParameterName = parameterName,
                        ParameterType = p.ParameterType.ToString(),
                        IsIn = p.IsIn
                    });
                }

                // The return type is appended as a final output row, so a method taking a and b
                // yields three rows: a, b and Result. A null return type leaves this row's type
                // null.
                ParameterModels.Add(new MethodParameterModel
                {
                    ParameterName = "Result",
                    ParameterType = methodInfo.ReturnType?.ToString(),
                    IsIn = false
                });
            }
        }

        // Raised even when no method was given, so bindings reread the view after it has been
        // cleared.
        RaisePropertyChanged(nameof(Parameters));
    }
}
