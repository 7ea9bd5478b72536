/*
 * Recently used property entry with a checked state that raises change notification on every set,
 * plus a flag marking complex properties.
 */
namespace Torrovio.Automation.Design.Models;

public class RecentPropertyItemModel : RecentMemberItemModel
{
    private bool mIsChecked;
    public bool IsChecked
    {
        get
        {
            return mIsChecked;
        }
        set
        {
            mIsChecked = value;
            RaisePropertyChanged("IsChecked");
        }
    }

    public bool IsComplexProperty { get; set; }
}
