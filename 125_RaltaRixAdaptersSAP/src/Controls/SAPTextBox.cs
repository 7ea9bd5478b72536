/*
 * Wraps an SAP text field and serves as an ICredentialTextBox. It passes length, read-only and
 * password settings, plus AppendText and Clear, on to a target of type ITextBoxTarget. Each of
 * those members resolves the target through VerifySapTextBoxTarget on every call. The TextChanged,
 * Cut, Copy and Paste events hide the base declarations with versions that carry their own
 * attributes. They still store handlers under the inherited keys and hook the matching events on
 * ControlTarget.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.SAP.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

#endregion

namespace RaltaRix.Adapters.SAP.Controls;

[ToolboxBitmap(typeof(System.Windows.Forms.TextBox))]
[DesignerCategory("Code")]
[System.ComponentModel.ToolboxItem(false)]
public class SapTextBox : SapControl, ICredentialTextBox
{
    #region Properties

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual int MaxLength => VerifySapTextBoxTarget().MaxLength;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual bool ReadOnly
    {
        get => VerifySapTextBoxTarget().ReadOnly;
        set => VerifySapTextBoxTarget().ReadOnly = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual int TextLength => VerifySapTextBoxTarget().TextLength;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual bool IsPassword
    {
        // Written straight through to the target, as is PasswordChar below; nothing is stored on
        // this object.
        get => VerifySapTextBoxTarget().IsPassword;
        set => VerifySapTextBoxTarget().IsPassword = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    public virtual char PasswordChar
    {
        get => VerifySapTextBoxTarget().PasswordChar;
        set => VerifySapTextBoxTarget().PasswordChar = value;
    }

    #endregion

    #region Events & Delegates

    [ExpeditorPropertyDefinition("Text", ValueSource.Property, "Text", ValueSetTechnique.Property, "Text")]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    [Synchronicity(Synchronicity.Asynchronous)]
    [Category("Property Changed")]
    [Description("Occurs when the text in the control is changed.")]
    public new event EventHandler TextChanged
    {
        // Stores the handler under the inherited TextChangedEvent key and passes a callback that
        // subscribes OnTextChanged to ControlTarget.TextChanged. Unlike the properties, this path
        // does not go through VerifySapTextBoxTarget.
        add => AddEventHandler(TextChangedEvent, value, delegate
        {
            ControlTarget.TextChanged += OnTextChanged;
        });
        remove => RemoveEventHandler(TextChangedEvent, value,
            delegate
            {
                ControlTarget.TextChanged -= OnTextChanged;
            });
    }

    [ExpeditorPropertyDefinition("Cut", ValueSetTechnique.Method, "Cut")]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    [Synchronicity(Synchronicity.Asynchronous)]
    [Category("Action")]
    [Description("Occurs after cut has been performed on a control.")]
    public new event EventHandler<CutCopyPasteEventArgs> Cut
    {
        // Cut, Copy and Paste follow the same pattern with their inherited keys and handlers.
        // Their ExpeditorPropertyDefinition attributes use ValueSetTechnique.Method rather than a
        // property.
        add => AddEventHandler(CutEvent, value, delegate
        {
            ControlTarget.Cut += OnCut;
        });
        remove => RemoveEventHandler(CutEvent, value, delegate
        {
            ControlTarget.Cut -= OnCut;
        });
    }

    [ExpeditorPropertyDefinition("Copy", ValueSetTechnique.Method, "Copy")]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    [Synchronicity(Synchronicity.Asynchronous)]
    [Category("Action")]
    [Description("Occurs after copy has been performed on a control.")]
    public new event EventHandler<CutCopyPasteEventArgs> Copy
    {
        add => AddEventHandler(CopyEvent, value, delegate
        {
            ControlTarget.Copy += OnCopy;
        });
        remove => RemoveEventHandler(CopyEvent, value, delegate
        {
            ControlTarget.Copy -= OnCopy;
        });
    }

    [ExpeditorPropertyDefinition("Paste", ValueSetTechnique.Method, "Paste")]
    [MemberVisibility(MemberVisibilityLevel.PublicProperties)]
    [Synchronicity(Synchronicity.Asynchronous)]
    [Category("Action")]
    [Description("Occurs after Paste has been performed on a control.")]
    public new event EventHandler<CutCopyPasteEventArgs> Paste
    {
        add => AddEventHandler(PasteEvent, value, delegate
        {
            ControlTarget.Paste += OnPaste;
        });
        remove => RemoveEventHandler(PasteEvent, value, delegate
        {
            ControlTarget.Paste -= OnPaste;
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Passes the text to the target's AppendText unchanged.
    /// </summary>
    public virtual void AppendText(string text)
    {
        VerifySapTextBoxTarget().AppendText(text);
    }

    public virtual void Clear()
    {
        VerifySapTextBoxTarget().Clear();
    }

    /// <summary>
    /// Returns the <see cref="ITextBoxTarget"/> as a strongly-typed object if able.
    /// </summary>
    /// <returns>The SAP <see cref="ITextBoxTarget"/> interface.</returns>
    [MemberVisibility(MemberVisibilityLevel.ProtectedMethods)]
    protected virtual ITextBoxTarget VerifySapTextBoxTarget()
    {
        // Yields null when the verified target is not an ITextBoxTarget, so the caller's member
        // access then throws NullReferenceException.
        return VerifyTarget() as ITextBoxTarget;
    }

    #endregion

    #region Implementation of IWindowsControl

    protected override Type GetAllowedTargetType()
    {
        // Reports ITextBoxTarget as the accepted target type.
        return typeof(ITextBoxTarget);
    }

    #endregion
}
