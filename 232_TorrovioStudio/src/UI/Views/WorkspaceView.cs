/*
 * Workspace view that re-raises LostFocus only when focus moves to an element outside every
 * WorkspaceView; its handlers are detached on unload.
 */
namespace Torrovio.Studio.UI.Views;

using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Torrovio.Core.UI.Controls;

public partial class WorkspaceView : TorrovioFocusableUserControl
{
    public WorkspaceView()
    {
        this.InitializeComponent();
        base.LostFocus += this.OnLostFocus;
        this.Unloaded += this.OnUnloaded;
    }

    /// <summary>
    /// Hides the inherited event, so subscribers through WorkspaceView hear only of focus leaving
    /// all workspace views.
    /// </summary>
    public new event RoutedEventHandler LostFocus;

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
         var topLevel = Application.Current?
                .Windows
                .OfType<Window>()
                .SingleOrDefault(x => x.IsActive);

         var focusedControl = FocusManager.GetFocusedElement(topLevel) as FrameworkElement;
         if (focusedControl == null)
         {
             return;
         }

         // Focus landing in any WorkspaceView, including this one, is not reported as lost.
         var workspaceView = focusedControl.ParentOfType<WorkspaceView>();
         if (workspaceView == null)
         {
             this.LostFocus?.Invoke(this, e);
         }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        base.LostFocus -= this.OnLostFocus;
        this.Unloaded -= this.OnUnloaded;
    }
}
