/*
 * Runs the bound view model's VisibleCommand with true each time the attached control becomes
 * visible. The handler is subscribed in OnAttached and removed in OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Torrovio.Automation.Design.ViewModels;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Automation.Design.UI.Behaviors;

public class AutomationSplitViewVisibilityBehavior : Behavior<TorrovioUserControl>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.IsVisibleChanged += AutopilotMessage_IsVisibleChanged;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.IsVisibleChanged -= AutopilotMessage_IsVisibleChanged;

    }

    private void AutopilotMessage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only a change to true counts, so hiding the control never runs the command.
        if (e.NewValue is not bool b || !b)
        {
            return;
        }

        // Any other kind of DataContext, or none at all, is skipped without error.
        if (AssociatedObject.DataContext is not AutomationSplitViewModel dataContext)
        {
            return;
        }

        // The null-conditional call does nothing when the view model has no command set.
        dataContext.VisibleCommand?.Execute(true);
    }
}
