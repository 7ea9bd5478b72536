/*
 * Closes every window owned by the attached window as soon as that window starts closing. The
 * Closing event is hooked on attach and unhooked on detach.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Torrovio.Applications.Recording.UI.Behaviors
{
    public class WindowClosingBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Closing += AssociatedObject_Closing;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Closing -= AssociatedObject_Closing;
            base.OnDetaching();
        }

        private void AssociatedObject_Closing(object sender, CancelEventArgs e)
        {
            // Application.Current is null when no WPF Application object exists, and then there
            // are no tracked windows to close.
            var application = Application.Current;
            if (application == null)
            {
                return;
            }
            // ToList takes a snapshot of the owned windows before any of them is closed.
            application.Windows
                .OfType<Window>()
                .Where(w => w.Owner == AssociatedObject)
                .ToList()
                .ForEach(w => w.Close());
        }
    }
}
