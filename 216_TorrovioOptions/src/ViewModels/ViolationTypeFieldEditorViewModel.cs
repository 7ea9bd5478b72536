/*
 * Lets a dialog edit a violation type's custom values. InitializeDialog copies each value into its
 * own CustomValuesPropertyDescriptor, grouped in a CustomValuesMethodDescriptor, so edits stay in
 * that buffer. On submit they are written back to the model, and cancel discards them. Setting
 * CloseWindow signals the view to close, and InitializeDialog must run before SubmitExecute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Models;
using Torrovio.Options.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.ViewModels;

/// <summary>
///     <para>
///         This is a view model to edit the custom values of a violation type
///     </para>
/// </summary>
[Service(typeof(ViolationTypeFieldEditorViewModel))]
public class ViolationTypeFieldEditorViewModel : DataErrorValidationViewModel, IDialogResultProvider<bool>,
    IDialogInitializer
{
    private bool mCloseWindow;
    private IMethodDescriptor mCustomValueObject;
    private ViolationTypeModel mViolationType;

    public ViolationTypeFieldEditorViewModel(ICommandFactory commandFactory) : base(commandFactory)
    {
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
        SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
    }

    public string Header => mViolationType?.Name ?? "";

    public bool CloseWindow
    {
        get => mCloseWindow;
        set
        {
            mCloseWindow = value;
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    public IMethodDescriptor CustomValueObject
    {
        get => mCustomValueObject;
        set
        {
            mCustomValueObject = value;
            RaisePropertyChanged(nameof(CustomValueObject));
        }
    }

    public bool Result { get; private set; }

    public ICommand CancelCommand { get; }

    public ICommand SubmitCommand { get; }

    public void InitializeDialog(object argument = null)
    {
        // Any argument that is not a ViolationTypeModel, null included, throws
        // ArgumentNullException.
        mViolationType = argument as ViolationTypeModel ?? throw new ArgumentNullException(nameof(argument));
        RaisePropertyChanged(nameof(Header));

        // With no custom values, CustomValueObject stays null and Submit returns without setting
        // Result.
        if (mViolationType.CustomValues == null)
        {
            return;
        }

        var descriptors = new List<PropertyDescriptor>();
        foreach (var keyValue in mViolationType.CustomValues)
        {
            // Each value must be non-null, because its runtime type becomes the descriptor's
            // property type.
            var pd = TypeDescriptor.CreateProperty(GetType(), keyValue.Key, keyValue.Value.GetType(),
            Array.Empty<Attribute>());
            descriptors.Add(new CustomValuesPropertyDescriptor(pd));
        }

        CustomValueObject = new CustomValuesMethodDescriptor(descriptors);
        // Values are copied into the buffer only after it is built, because each descriptor starts
        // out null.
        foreach (var key in mViolationType.CustomValues.Keys)
        {
            CustomValueObject.SetValue(key, mViolationType.CustomValues[key]);
        }
    }

    protected internal void CancelExecute(object obj)
    {
        CloseWindow = true;
    }

    protected internal void SubmitExecute(object obj)
    {
        var isValid = Validate();
        if (!isValid)
        {
            return;
        }

        // A guard for a dialog opened on a type without custom values.
        if (CustomValueObject == null)
        {
            return;
        }

        // ToList takes a snapshot of the keys, because assigning through the indexer while
        // enumerating Keys would invalidate the enumerator.
        foreach (var key in mViolationType.CustomValues.Keys.ToList())
        {
            mViolationType.CustomValues[key] = CustomValueObject.GetValue(key);
        }

        // Result becomes true only here, so a cancelled or invalid submit leaves it false.
        Result = true;
        CloseWindow = true;
    }

    public override bool Validate()
    {
        // Validation only reports whether errors are already recorded and performs no checks of
        // its own.
        return !HasErrors;
    }
}
