/*
 * Shows an optional header above wrapped text blocks, one per string, rebuilt whenever the line
 * array is replaced.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
  public partial class HeaderedTextBlock : UserControl
  {
    private string[] mLines;

    public HeaderedTextBlock()
    {
      this.InitializeComponent();
    }

    public string HeaderText
    {
      get => this.txtHeader?.Text;
      set
      {
        // Before the header element exists, the value is dropped.
        if (this.txtHeader == null)
        {
          return;
        }

        this.txtHeader.Text = value;
        // A null or empty header collapses so it takes no space.
        this.txtHeader.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public string[] Lines
    {
      get => this.mLines;
      set
      {
        // Clearing first means a null array leaves the panel empty rather than keeping old lines.
        this.pnlContent.Children.Clear();
        this.mLines = value;
        if (this.mLines == null)
        {
          return;
        }

        foreach (string line in this.mLines)
        {
          var block = new TextBlock {Text = line, TextWrapping = TextWrapping.Wrap};
          block.Margin = new Thickness(0, 0, 0, 2);
          this.pnlContent.Children.Add(block);
        }
      }
    }
  }
}
