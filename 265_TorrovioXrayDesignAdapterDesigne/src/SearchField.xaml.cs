/*
 * A WPF search box control that raises SearchTriggered carrying the entry's current text. Text
 * changes, search-button clicks and the Enter key all lead to OnSearch. SearchMode decides whether
 * text changes and clicks count, while Enter fires in every mode. The public properties forward to
 * named markup elements and quietly do nothing when an element is absent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// Interaction logic for SearchField.xaml
    /// </summary>
    public partial class SearchField : System.Windows.Controls.UserControl
    {
        public enum MagnifyIconPosition
        {
            Left,
            Right,
        }

        public enum SearchTriggerMode
        {
            OnTextChange,
            OnClick,
            OnClickAndTextChange,
            OnEnterOnly,
        }

        public event EventHandler<SearchEventArgs> SearchTriggered;

        /// <summary>
        /// Starts at Left. Because the setter returns early on an unchanged value, assigning Left
        /// leaves both magnifier icons with their markup visibility.
        /// </summary>
        private MagnifyIconPosition mIconPosition = MagnifyIconPosition.Left;

        public SearchTriggerMode SearchMode { get; set; } = SearchTriggerMode.OnTextChange;

        public String Text
        {
            get
            {
                return txtEntry?.Text;
            }
            set
            {
                if (txtEntry == null)
                {
                    return;
                }
                txtEntry.Text = value;
            }
        }

        public String PlaceholderText
        {
            get
            {
                return txtPlaceholder?.Text;
            }
            set
            {
                if (txtPlaceholder == null)
                {
                    return;
                }
                txtPlaceholder.Text = value;
            }
        }

        public MagnifyIconPosition IconPosition
        {
            get
            {
                return mIconPosition;
            }
            set
            {
                if (mIconPosition == value)
                {
                    return;
                }
                mIconPosition = value;

                // Exactly one magnifier icon ends up visible. Collapsed also removes the hidden
                // one from layout.
                Boolean lLeft = (mIconPosition == MagnifyIconPosition.Left);
                txtMagnifyLeft.Visibility = lLeft ? Visibility.Visible : Visibility.Collapsed;
                txtMagnifyRight.Visibility = lLeft ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Boolean ShowSearchButton
        {
            get
            {
                // Reports false when the button element is missing, not only when it is hidden.
                return btnSearch != null && btnSearch.Visibility == Visibility.Visible;
            }
            set
            {
                if (btnSearch == null)
                {
                    return;
                }
                btnSearch.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public SearchField()
        {
            InitializeComponent();
        }

        private void txtEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns early unless both elements exist, so no search is raised in that case.
            if (txtPlaceholder == null || txtEntry == null) return;
            var lEmpty = String.IsNullOrEmpty(txtEntry.Text);
            // Empty text gives the entry a null background, making it transparent. Any other text
            // gives it a white background.
            txtEntry.Background = lEmpty ? null : Brushes.White;
            if (SearchMode == SearchTriggerMode.OnTextChange || SearchMode == SearchTriggerMode.OnClickAndTextChange)
            {
                OnSearch();
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (SearchMode == SearchTriggerMode.OnClick || SearchMode == SearchTriggerMode.OnClickAndTextChange)
            {
                OnSearch();
            }
        }

        private void OnSearch()
        {
            // Handlers run synchronously and receive the entry text as it is at this moment.
            SearchTriggered?.Invoke(this, new SearchEventArgs(txtEntry.Text));
        }

        private void txtEntry_KeyDown(object sender, KeyEventArgs e)
        {
            // No SearchMode check here, so Enter raises a search even under OnTextChange or
            // OnClick.
            if (e.Key == Key.Enter)
            {
                OnSearch();
            }
        }
    }
}
