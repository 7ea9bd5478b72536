/*
 * Shows a modal dialog for editing one text value and hands the result back to the caller.
 * ShowEditor builds the window, hooks Loaded, blocks on ShowDialog and then reads EditorValue.
 * EditorValue starts as the incoming value and is replaced only by the submit button or Enter, so
 * cancel, Escape or closing the window return the original value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Interaction logic for LongTextValueEditor.xaml
    /// </summary>
    public partial class LongTextValueEditor : Window
    {
        private string EditorValue { get; set; }

        private LongTextValueEditor(string propertyName, string propertyValue)
        {
            InitializeComponent();
            this.txtName.Text = propertyName;
            this.tbEditor.Text = propertyValue;
            EditorValue = propertyValue;
        }

        public static string ShowEditor(string name, string value)
        {
            LongTextValueEditor view = new LongTextValueEditor(name, value);
            // Hooked before ShowDialog, so when the window first loads, focus goes to the text box
            // and the caret sits after the last character.
            view.Loaded += ModalDialog_Loaded;
            view.ShowDialog();
            return view.EditorValue;

        }

        private static void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var window = sender as LongTextValueEditor;

            Keyboard.Focus(window.tbEditor);
            window.tbEditor.CaretIndex = window.tbEditor.Text.Length;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) 
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            EditorValue = this.tbEditor.Text;
            this.Close();
        }

        private void TbEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This runs in the preview phase, so Enter commits and closes the window instead of
            // reaching the text box.
            if (e.Key == Key.Enter)
            {
                EditorValue = this.tbEditor.Text;
                this.Close();
            }
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
