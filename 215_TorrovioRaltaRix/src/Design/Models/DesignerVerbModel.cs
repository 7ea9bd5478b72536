/*
 * Bindable view model for a designer verb menu entry. Header, Visibility and Items raise
 * PropertyChanged when set; the other properties do not notify.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.RaltaRix.Design.Models;

public class DesignerVerbModel : ModelBindableBase
{
    private string mHeader;
    private Visibility mVisibility;

    public int VerbIndex { get; set; }

    public string Header
    {
        get => mHeader;
        set
        {
            mHeader = value;
            RaisePropertyChanged(nameof(Header));
        }
    }

    public Visibility Visibility
    {
        get => mVisibility;
        set
        {
            mVisibility = value;
            RaisePropertyChanged(nameof(Visibility));
        }
    }

    public ICommand Command { get; set; }

    public object CommandParameter { get; set; }

    public bool IsRootVerb { get; set; }

    public bool GroupStart { get; set; }

    /// <summary>
    /// Replacing the collection raises a notification; changes inside it are reported only by the
    /// ObservableCollection itself.
    /// </summary>
    public ObservableCollection<DesignerVerbModel> Items
    {
        get => mItems;
        set
        {
            mItems = value;
            RaisePropertyChanged(nameof(Items));
        }
    }

    /// <summary>
    /// Starts as an empty collection, so Items is not null unless it is set to null.
    /// </summary>
    private ObservableCollection<DesignerVerbModel> mItems = [];
}
