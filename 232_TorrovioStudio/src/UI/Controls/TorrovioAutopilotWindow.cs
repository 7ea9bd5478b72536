/*
 * When the window closes, walks its logical tree from the window downward and empties the Xaml
 * Behaviors collection of every element reached, so behaviors attached anywhere in the window are
 * cleared on close.
 */
using System;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioAutopilotWindow : TorrovioWindow
    {
        public TorrovioAutopilotWindow()
        {
            this.Closed += AutopilotWindow_OnClosed;
        }

        private void AutopilotWindow_OnClosed(object sender, EventArgs e)
        {
            ClearAllBehaviors(this);
        }

        private void ClearAllBehaviors(DependencyObject parent)
        {
            if (parent == null)
            {
                return;
            }

            Interaction.GetBehaviors(parent)?.Clear();

            // Logical children that are not DependencyObjects, such as plain text content, are
            // skipped.
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject childObject)
                {
                    ClearAllBehaviors(childObject);
                }
            }
        }
    }
}
