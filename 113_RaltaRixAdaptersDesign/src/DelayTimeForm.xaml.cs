/*
 * Modal dialog that asks for a delay in whole seconds. Show opens it, typing and pasting are
 * limited to digits, and OK accepts only values from 1 to 60 before closing with a true result.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace RaltaRix.Adapters.Design
{
  public partial class DelayTimeForm : Window
  {
    private int mSeconds;

    private DelayTimeForm(Window owner, int initialSeconds)
    {
      this.InitializeComponent();
      this.mSeconds = initialSeconds;
      // Centres the dialog horizontally over the owner and places it 30 units below the owner's
      // top edge.
      this.Left = owner.Left + owner.Width / 2.0 - this.Width / 2.0;
      this.Top = owner.Top + 30.0;
      this.txtTime.Text = this.mSeconds.ToString();
    }

    public static bool Show(Window owner, int initialSeconds, out int seconds)
    {
      DelayTimeForm delayTimeForm = new DelayTimeForm(owner, initialSeconds);
      // A dialog closed without a result counts as false; when the result is true, seconds lies
      // between 1 and 60.
      bool result = delayTimeForm.ShowDialog().GetValueOrDefault();
      seconds = delayTimeForm.mSeconds;
      return result;
    }

    private void TxtTime_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Editing keys, arrow keys and digits pass through; marking any other key handled stops it
      // reaching the text box, so letters, signs and spaces cannot be typed.
      if (e.Key == Key.Back || e.Key == Key.Delete || (e.Key == Key.Tab || e.Key == Key.Left) || (e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down) || this.IsIntKey(e.Key))
        return;
      e.Handled = true;
    }

    private bool IsIntKey(Key key)
    {
      if (key < Key.D0 || key > Key.D9)
        return key >= Key.NumPad0 && key <= Key.NumPad9;
      return true;
    }

    private void TxtTime_Pasting(object sender, DataObjectPastingEventArgs e)
    {
      // Pastes are cancelled unless the text is non-empty and all digits; "42" is accepted, while
      // "4 2" or "-5" is rejected.
      if (!e.DataObject.GetDataPresent(typeof (string)))
      {
        e.CancelCommand();
      }
      else
      {
        string data = e.DataObject.GetData(typeof (string)) as string;
        if (string.IsNullOrEmpty(data))
          e.CancelCommand();
        else if (Regex.IsMatch(data, "[^0-9]"))
          e.CancelCommand();
      }
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = new bool?(false);
      this.Close();
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrWhiteSpace(this.txtTime.Text))
      {
        MessageBox.Show("You must enter an integer value.", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      else
      {
        // TryParse writes straight into mSeconds; text too long for an int, such as "99999999999",
        // fails here and gets the invalid-value message.
        if (int.TryParse(this.txtTime.Text, out this.mSeconds))
        {
          // Range check: "0" is rejected as too small and "75" as above 60, and in both cases the
          // dialog stays open.
          if (this.mSeconds <= 0)
          {
            MessageBox.Show("You must enter a integer value greater than 0.", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
          if (this.mSeconds > 60)
          {
            MessageBox.Show("Delay can not be more than 60 seconds.", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
          this.DialogResult = new bool?(true);
          this.Close();
        }
        else
        {
          MessageBox.Show("You must enter a valid integer value.", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }
  }
}
