using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioComboBox : ComboBox
    {
        public ObservableCollection<FrameworkElement> ExtendedOptions
        {
            get { return (ObservableCollection<FrameworkElement>)GetValue(ExtendedOptionsProperty); }
            set { SetValue(ExtendedOptionsProperty, value); }
        }
        public TorrovioComboBox()
        {
            // Set per instance in the constructor, because a collection given as default metadata
            // would be shared by every TorrovioComboBox.
            ExtendedOptions = new ObservableCollection<FrameworkElement>();
        }

        public static readonly DependencyProperty ExtendedOptionsProperty = DependencyProperty.Register(
            "ExtendedOptions", typeof(ObservableCollection<FrameworkElement>), typeof(TorrovioComboBox));


    }
}
