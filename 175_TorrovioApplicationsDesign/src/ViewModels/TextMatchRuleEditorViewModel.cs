/*
 * Backs a dialog that edits a text-matching rule (mode, pattern text, case sensitivity, culture)
 * and lets the user try the rule against a sample input. InitializeDialog must run first. It
 * clones the incoming rule into mData, and every rule property reads and writes that copy, doing
 * nothing while it is null. Each change to the rule or the test input reruns UpdateMatchStatus, so
 * the match indicators stay current. Submit compiles the pattern for regex and wildcard modes,
 * then builds a new Result and sets CloseWindow. Cancel only sets CloseWindow and leaves Result
 * untouched.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using RaltaRix;
using RaltaRix.Adapters;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.ViewModels;

[Service(typeof(TextMatchRuleEditorViewModel))]
public class TextMatchRuleEditorViewModel : ModelBindableBase, IDialogResultProvider<TextMatchData>, IDialogInitializer
{
    /// <summary>
    /// Working copy of the rule being edited. It stays null until InitializeDialog runs, and the
    /// property setters rely on that null check.
    /// </summary>
    private TextMatchData mData;
    private bool mCloseWindow;
    private string mTestInput;
    private bool mIsTestInputMatch;
    private bool mContainsActualValue;

    public ObservableCollection<CultureInfoData> Cultures { get; } = new();

    [ExcludeFromCodeCoverage]
    public TextMatchRuleEditorViewModel()
    {
        // mData is null here, so the rule setters return without storing anything and the getters
        // fall back to null, default or false. Only TestInput is kept, which makes
        // ContainsActualValue true and IsTestInputMatch false.
        this.MatchMode = default;
        this.MatchText = "LoginForm";
        this.TestInput = "LoginForm";
        this.IgnoreCase = true;
        this.Cultures.AddRange(CultureInfoDataConverter.StandardValues.Cast<CultureInfoData>().ToList());
        this.SelectedCulture = this.Cultures.FirstOrDefault(c => c.DisplayName == "(UserCulture)");
    }

    /// <summary>
    /// This constructor only creates the commands. Cultures stays empty until InitializeDialog
    /// fills it.
    /// </summary>
    public TextMatchRuleEditorViewModel(ICommandFactory commandFactory)
    {
        this.SubmitCommand = commandFactory.CreateCommand(this.SubmitExecute);
        this.CancelCommand = commandFactory.CreateCommand(this.CancelExecute);
        this.EscapeCharactersCommand = commandFactory.CreateCommand(this.EscapeCharactersExecute);
    }

    #region Public Properties for Bindings

    public ICommand CancelCommand { get; set; }

    public ICommand SubmitCommand { get; set; }

    public ICommand EscapeCharactersCommand { get; set; }

    public string MatchText
    {
        get => this.mData?.Text;
        set
        {
            // Assigning an equal value returns early, so no recompute and no change notification
            // happen.
            if (this.mData is null || this.mData.Text == value) return;

            this.mData.Text = value;
            UpdateMatchStatus();
            RaisePropertyChanged(nameof(MatchText));
        }
    }

    public TextMatchMode MatchMode
    {
        get => this.mData?.Mode ?? default;
        set
        {
            if (this.mData is null || this.mData.Mode == value)
                return;

            this.mData.Mode = value;
            UpdateMatchStatus();
            RaisePropertyChanged(nameof(MatchMode));
            // IsRegexMode is computed from Mode, so it is announced together with it.
            RaisePropertyChanged(nameof(IsRegexMode));
        }
    }

    public bool IgnoreCase
    {
        get => this.mData?.IgnoreCase ?? false;
        set
        {
            if (this.mData is null || this.mData.IgnoreCase == value) return;

            this.mData.IgnoreCase = value;
            UpdateMatchStatus();
            RaisePropertyChanged(nameof(IgnoreCase));
        }
    }

    public CultureInfoData SelectedCulture
    {
        get => this.mData?.Culture;
        set
        {
            if (this.mData is null || this.mData.Culture == value) return;

            this.mData.Culture = value;
            UpdateMatchStatus();
            RaisePropertyChanged(nameof(SelectedCulture));
        }
    }

    public string TestInput
    {
        get => this.mTestInput;
        set
        {
            // Unlike the rule setters, this one always stores the value and recomputes, even when
            // the value is unchanged or mData is null.
            this.mTestInput = value;
            UpdateMatchStatus();
            RaisePropertyChanged(nameof(TestInput));
        }
    }

    public bool IsTestInputMatch
    {
        get => this.mIsTestInputMatch;
        set
        {
            this.mIsTestInputMatch = value;
            RaisePropertyChanged(nameof(IsTestInputMatch));
        }
    }

    public bool ContainsActualValue
    {
        get => this.mContainsActualValue;
        set
        {
            this.mContainsActualValue = value;
            RaisePropertyChanged(nameof(ContainsActualValue));
        }
    }

    public bool CloseWindow
    {
        get => this.mCloseWindow;
        set
        {
            this.mCloseWindow = value;
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    /// <summary>
    /// tool tip while hovering on testInput texbox
    /// </summary>
    public string TestInputToolTip => $"Enter a sample input string here to validate how it behaves with the rule settings above."+ 
            $"\nThe system will evaluate your input using the selected mode(e.g., contains, regex),"+ 
            $"\nculture, and case sensitivity options.";

    /// <summary>
    /// flag to handle escape button visible when mode is regex only
    /// </summary>
    public bool IsRegexMode => mData?.Mode == TextMatchMode.Regex;

    /// <summary>
    /// return required property
    /// </summary>
    public TextMatchData Result { get; protected internal set; }

    #endregion

    /// <summary>
    /// initializing dialog editor
    /// </summary>
    public void InitializeDialog(object arguments = null)
    {
        if (arguments == null)
            throw new ArgumentNullException(nameof(arguments));

        if (arguments is not TextMatchData data)
            throw new ArgumentException($"Argument of {typeof(TextMatchData)} is expected.");

        // Edits go to a clone, so the caller's object is never modified. The caller receives a
        // separate Result on submit instead.
        this.mData = (TextMatchData) data.Clone();
        // Appends the standard cultures without clearing the list first.
        this.Cultures.AddRange(CultureInfoDataConverter.StandardValues.Cast<CultureInfoData>().ToList());
        // Picks the list item whose DisplayName equals the rule's culture name and assigns it
        // through the setter, giving null when no name matches. This requires the incoming rule to
        // have a non-null Culture.
        this.SelectedCulture = this.Cultures.FirstOrDefault(c => c.DisplayName == this.mData.Culture.DisplayName);
        // The clone was assigned straight to mData without going through the setters, so the
        // bindings are notified here explicitly.
        RaisePropertyChanged(nameof(MatchMode));
        RaisePropertyChanged(nameof(IgnoreCase));
        RaisePropertyChanged(nameof(MatchText));
        RaisePropertyChanged(nameof(IsRegexMode));
        RaisePropertyChanged(nameof(SelectedCulture));
        RaisePropertyChanged(nameof(Cultures));
    }

    #region Validation
    /// <summary>
    /// validating required properties
    /// </summary>
    public override bool Validate()
    {
        // Clears the errors from the previous run, so a corrected pattern does not keep an old
        // message. IsMatch is only evaluated after the pattern has compiled.
        this.ClearErrors();
        if (!this.ValidateMatchPattern())
            return false;

        this.IsTestInputMatch = this.mData.IsMatch(this.TestInput);
        // After the pattern check passes, the outcome is left to the base validation.
        return base.Validate();
    }

    #endregion

    #region Execution
    /// <summary>
    /// used to close editor window 
    /// </summary>
    protected internal void CancelExecute(object parameter)
    {
        this.CloseWindow = true;
    }


    /// <summary>
    /// submitting the bindings 
    /// </summary>
    protected internal void SubmitExecute(object parameter)
    {
        // On failure the window stays open, and the error is reported against MatchText.
        if (!this.Validate())
            return;

        // Builds a new object instead of handing back mData. The culture is cloned so the result
        // does not share the list item, which means SelectedCulture must not be null here.
        this.Result = new TextMatchData()
        {
            Mode = this.MatchMode,
            Culture = (CultureInfoData) this.SelectedCulture.Clone(),
            IgnoreCase = this.IgnoreCase,
            Text = this.MatchText
        };

        this.CloseWindow = true;
    }

    /// <summary>
    /// escapes regex characters in the Match Text
    /// </summary>
    protected internal void EscapeCharactersExecute(object parameter)
    {
        // For example, "a.b" becomes "a\.b", so the dot matches only a literal dot. Validate then
        // refreshes the errors and the test-input match.
        this.MatchText = Regex.Escape(this.MatchText);
        this.Validate();
    }

    #endregion
    #region Helpers
    
    /// <summary>
    /// validate the syntax properly based on mode,match pattern,ignorecase
    /// </summary>
    private bool ValidateMatchPattern()
    {
        try
        {
            // The negated modes use the same pattern syntax, so they are compiled the same way.
            // All other modes skip the syntax check and always pass.
            if (mData.Mode is TextMatchMode.Regex or TextMatchMode.IsNotRegex)
            {
                TextMatchHelper.CompileRegex(this.mData.Text,this.mData.IgnoreCase, throwException: true);
            }
            else if (mData.Mode is TextMatchMode.Wildcard or TextMatchMode.IsNotWildcard)
            {
                TextMatchHelper.CompileWildcard(this.mData.Text,this.mData.IgnoreCase, throwException: true);
            }

            return true;
        }
        catch (Exception ex)
        {
            // The compiler's message is shown as the error on MatchText.
            this.RaiseError(nameof(MatchText), ex.Message);
            return false;
        }
    }

    /// <summary>
    /// update required flag for updating notification
    /// </summary>
    private void UpdateMatchStatus()
    {
        // False for a null, empty or whitespace-only input such as "  ".
        this.ContainsActualValue = !string.IsNullOrWhiteSpace(this.mTestInput);
        // Stays false before InitializeDialog, because mData is still null.
        this.IsTestInputMatch = this.mData?.IsMatch(TestInput) ?? false;

    }

    #endregion
}
