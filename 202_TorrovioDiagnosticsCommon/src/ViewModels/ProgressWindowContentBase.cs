namespace Torrovio.Diagnostics.Common.ViewModels;

/// <summary>
/// Base of the view models of views shown in a progress window: a text saying what is done and how far it is.
/// </summary>
public abstract class ProgressWindowContentBase : BaseNotifyPropertyChanged
{
    private string mProgressText;
    private int mProgressState;

    /// <summary>
    /// What is being done.
    /// </summary>
    public string ProgressText
    {
        get => mProgressText;
        set
        {
            mProgressText = value;
            RaisePropertyChanged(nameof(ProgressText));
        }
    }

    /// <summary>
    /// How far it is, from 0 to 100.
    /// </summary>
    public int ProgressState
    {
        get => mProgressState;
        set
        {
            mProgressState = value;
            RaisePropertyChanged(nameof(ProgressState));
        }
    }
}
