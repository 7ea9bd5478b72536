/*
 * A WPF code-behind that maps the text-cleanup settings of FilterOptions onto a set of check boxes
 * and a character text box, and back again. Populate first clears every control, then copies the
 * flags only when IsFilteredValue is set. Save writes the flags back, and stores the characters
 * only while their check box is ticked. The check-box handlers show or collapse the advanced
 * panel, and enable or disable the character box, as the boxes change.
 */
namespace RaltaRix.Pdf.PdfConnector.Design;
using System.Windows;
public partial class FilterSelection
{
    /// <summary>
    /// true if the filter is enabled, false otherwise
    /// </summary>
    public bool FilterEnabled
    {
        get
        {
            // GetValueOrDefault turns an indeterminate (null) check state into false, so these
            // getters only ever return true or false.
            return chkFilterValue.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkFilterValue.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets trim
    /// </summary>
    public bool Trim
    {
        get
        {
            return chkTrim.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkTrim.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets remove letters
    /// </summary>
    public bool RemoveLetters
    {
        get
        {
            return chkRemoveLetters.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkRemoveLetters.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets remove number
    /// </summary>
    public bool RemoveNumbers
    {
        get
        {
            return chkRemoveNumbers.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkRemoveNumbers.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets remove non printable
    /// </summary>
    public bool RemoveNonPrintable
    {
        get
        {
            return chkRemoveNonPrintable.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkRemoveNonPrintable.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets remove blank lines
    /// </summary>
    public bool RemoveBlankLines
    {
        get
        {
            return chkRemoveBlankLines.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkRemoveBlankLines.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets remove spaces
    /// </summary>
    public bool RemoveSpaces
    {
        get
        {
            return chkRemoveSpaces.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkRemoveSpaces.IsChecked = value;
        }
    }

    /// <summary>
    /// Gets or sets notAllowedChars
    /// </summary>
    public bool UseNotAllowedChars
    {
        get
        {
            return chkNotAllowedChars.IsChecked.GetValueOrDefault();
        }
        set
        {
            chkNotAllowedChars.IsChecked = value;
        }
    }


    /// <summary>
    /// Gets or sets not allowed chars
    /// </summary>
    public string NotAllowedChars
    {
        get
        {
            return txtNotAllowedChars.Text;
        }
        set
        {
            txtNotAllowedChars.Text = value;
        }
    }

    /// <summary>
    /// Gets or sets the NotAllowedCharsErrorMsg
    /// </summary>
    public string NotAllowedCharsErrorMsg
    {
        get
        {
            return txtNotAllowedChars.ErrorMsg;
        }
        set
        {
            txtNotAllowedChars.ErrorMsg = value;
        }
    }
    public FilterSelection()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only Trim and RemoveBlankLines follow enableDefaults. Every other box is unticked and the
    /// character text is emptied either way, so ResetOptions(true) leaves exactly those two options
    /// ticked.
    /// </summary>
    public void ResetOptions(bool enableDefaults)
    {
        chkTrim.IsChecked = enableDefaults;
        chkRemoveLetters.IsChecked = false;
        chkRemoveNumbers.IsChecked = false;
        chkRemoveNonPrintable.IsChecked = false;

        chkRemoveBlankLines.IsChecked = enableDefaults;
        chkRemoveSpaces.IsChecked = false;

        chkNotAllowedChars.IsChecked = false;
        txtNotAllowedChars.Clear();
    }

    public void Populate(FilterOptions options)
    {
        // Resetting first means anything not copied below stays cleared. For example, when
        // RemoveChars is empty, the character box stays unticked and empty rather than keeping
        // earlier input.
        ResetOptions(false);
        if (!options.IsFilteredValue)
        {
            // With filtering off, the other flags in options are ignored and the controls keep
            // their cleared state.
            this.FilterEnabled = false;            
            return;
        }

        this.FilterEnabled = true;
        this.Trim = options.TrimLines;
        this.RemoveLetters = options.RemoveLetters;
        this.RemoveNumbers = options.RemoveNumbers;
        this.RemoveNonPrintable = options.RemoveNonPrintable;
        this.RemoveBlankLines = options.RemoveBlankLines;
        this.RemoveSpaces = options.RemoveSpaces;
        // The character option counts as on only when RemoveChars holds at least one character;
        // null or empty leaves it off.
        if (!string.IsNullOrEmpty(options.RemoveChars))
        {
            UseNotAllowedChars = true;
            NotAllowedChars = options.RemoveChars;            
        }
        
    }

    /// <summary>
    /// Every flag is written even when FilterEnabled is false, and IsFilteredValue is never touched
    /// here.
    /// </summary>
    public void Save(FilterOptions options)
    {
        options.TrimLines = Trim;
        options.RemoveLetters = RemoveLetters;
        options.RemoveNumbers = RemoveNumbers;
        options.RemoveNonPrintable = RemoveNonPrintable;
        options.RemoveBlankLines = RemoveBlankLines;
        options.RemoveSpaces = RemoveSpaces;
        // An unticked box stores an empty string even if text remains in the box, so a later
        // Populate leaves the character option off.
        if (UseNotAllowedChars)
            options.RemoveChars = NotAllowedChars;
        else
            options.RemoveChars = string.Empty;
    }


    /// <summary>
    /// This only checks that the text box is non-empty and ignores UseNotAllowedChars. As a side
    /// effect it sets or clears the error message shown on txtNotAllowedChars.
    /// </summary>
    public bool ValidateNotAllowedChars()
    {
        if (string.IsNullOrEmpty(NotAllowedChars))
        {                        
            this.txtNotAllowedChars.ErrorMsg = "No characters specified.";
            return false;
        }

        this.txtNotAllowedChars.ErrorMsg = string.Empty;
        return true;
    }

    private void chkFilterValue_Checked(object sender, RoutedEventArgs e)
    {
        // The null check covers the handler running while InitializeComponent is still building
        // the tree, before the panel field is assigned.
        if (this.svFixedValueAdvanced != null)
            this.svFixedValueAdvanced.Visibility = System.Windows.Visibility.Visible;
    }

    private void chkFilterValue_Unchecked(object sender, RoutedEventArgs e)
    {
        if (this.svFixedValueAdvanced != null)
        this.svFixedValueAdvanced.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void chkNotAllowedChars_Checked(object sender, RoutedEventArgs e)
    {
        if (this.txtNotAllowedChars != null)
            this.txtNotAllowedChars.IsEnabled = true;
    }

    private void chkNotAllowedChars_Unchecked(object sender, RoutedEventArgs e)
    {
        if (this.txtNotAllowedChars != null)
        {
            this.txtNotAllowedChars.IsEnabled = false;
            // Clearing the error here stops a stale validation message from staying on a box that
            // can no longer be edited.
            this.txtNotAllowedChars.ErrorMsg = string.Empty;
        }
    }

   

    
}
