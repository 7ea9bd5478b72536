/*
 * Small button that shows either an ellipsis for dialog editors or a down arrow otherwise, and
 * marks a pushed state with a dark grey background instead of white.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RaltaRix.Adapters.Design
{
  /// <summary>
  /// Interaction logic for EditorButton.xaml
  /// </summary>
  public partial class EditorButton : System.Windows.Controls.UserControl
  {
    private bool mDialog;
    private bool mPushed;

    /// <summary>
    /// The setter repaints the background directly, so assigning this property is what changes the
    /// pushed look.
    /// </summary>
    public bool IsPushed
    {
      get => this.mPushed;
      set
      {
        this.mPushed = value;
        if (this.mPushed)
          this.Background = System.Windows.Media.Brushes.DarkGray;
        else
          this.Background = System.Windows.Media.Brushes.White;
      }
    }

    public bool IsDialog
    {
      get => this.mDialog;
      set
      {
        this.mDialog = value;
        if (this.mDialog)
        {
          this.txtEllipses.Visibility = Visibility.Visible;
          this.pathDownArrow.Visibility = Visibility.Collapsed;
        }
        else
        {
          this.txtEllipses.Visibility = Visibility.Collapsed;
          this.pathDownArrow.Visibility = Visibility.Visible;
        }
      }
    }

    public EditorButton()
    {
      this.InitializeComponent();
      // The field is set directly, so the ellipsis and arrow keep their markup visibility until
      // IsDialog is assigned.
      this.mDialog = false;
      this.Cursor = null;
    }

    protected override void OnMouseDown(MouseButtonEventArgs arg)
    {
      // A left press shows the pushed look and requests a redraw, then the earlier value is put
      // back, so IsPushed ends as it started.
      bool wasPushed = this.IsPushed;
      base.OnMouseDown(arg);
      if (arg.ChangedButton == MouseButton.Left)
      {
        this.IsPushed = true;
        this.InvalidateVisual();
      }
      this.IsPushed = wasPushed;
    }

    protected override void OnMouseUp(MouseButtonEventArgs arg)
    {
      // Same pattern for release, with the pushed look cleared before the earlier value is
      // restored.
      bool wasPushed = this.IsPushed;
      base.OnMouseUp(arg);
      if (arg.ChangedButton == MouseButton.Left)
      {
        this.IsPushed = false;
        this.InvalidateVisual();
      }
      this.IsPushed = wasPushed;
    }
  }
}
