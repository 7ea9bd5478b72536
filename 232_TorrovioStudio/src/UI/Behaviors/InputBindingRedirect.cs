/*
 * Moves input bindings from an element up to its window while the element is loaded, and hands
 * them back when it unloads. A static dictionary keyed by element records the target window and
 * the moved bindings, so the Unloaded handler knows what to take off the window and return. Loaded
 * and Unloaded each unhook themselves, and Unloaded hooks both again, giving one move per load.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Torrovio.Studio.UI.Behaviors
{
    public class InputBindingRedirect
    {
        private class Commands
        {
            public Window Window
            {
                get;
                set;
            }

            public List<InputBinding> InputBindings
            {
                get;
                private set;
            } = new List<InputBinding>();
        }

        /// <summary>
        /// Shared by all elements; an element has an entry only while its bindings sit on the
        /// window.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, Commands> mWindowCommands =
            new Dictionary<FrameworkElement, Commands>();

        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled",
            typeof(bool), typeof(InputBindingRedirect), new PropertyMetadata(false, OnEnabledChanged));

        public static bool GetEnabled(FrameworkElement obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(FrameworkElement obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Elements shown in a designer get no handlers, so their bindings stay where they are.
            if (!(obj is FrameworkElement frameworkElement) || DesignerProperties.GetIsInDesignMode(frameworkElement))
            {
                return;
            }

            frameworkElement.Loaded += FrameworkElement_Loaded;
            frameworkElement.Unloaded += FrameworkElement_Unloaded;
        }

        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            var fe = (sender as FrameworkElement);

            fe.Loaded -= FrameworkElement_Loaded;

            // With no window there is nothing to move the bindings to, so the element keeps them.
            var window = Window.GetWindow(fe);
            if (window == null)
            {
                return;
            }

            // An element with no bindings, or one already recorded, is skipped, so bindings are
            // never moved twice.
            if (fe.InputBindings.Count > 0 && !mWindowCommands.ContainsKey(fe))
            {
                var commands = new Commands { Window = window };
                mWindowCommands.Add(fe, commands);

                // Remove the InputBindings in the reverse way
                for (var i = fe.InputBindings.Count - 1; i >= 0; --i)
                {
                    var ib = fe.InputBindings[i];
                    window.InputBindings.Add(ib);
                    fe.InputBindings.Remove(ib);

                    // Recording each moved binding lets the Unloaded handler take exactly these
                    // off the window and return them.
                    commands.InputBindings.Add(ib);
                }
            }
        }

        private static void FrameworkElement_Unloaded(object sender, RoutedEventArgs e)
        {
            var fe = (sender as FrameworkElement);

            fe.Unloaded -= FrameworkElement_Unloaded;

            // The entry is dropped at the end; the bindings go back to the element and both
            // handlers are attached again, so a reloaded element moves them once more.
            if (!mWindowCommands.ContainsKey(fe))
            {
                return;
            }

            // The window is taken from the record rather than looked up again, since an unloading
            // element may no longer be inside it.
            var commands = mWindowCommands[fe];
            var window = commands.Window;

            // Each pass removes the first window binding that belongs to this element, so running
            // as many passes as the window has bindings clears them all while leaving other
            // bindings in place.
            for (var i = window.InputBindings.Count - 1; i >= 0; --i)
            {
                var ibWindow = window.InputBindings[i];
                var ibZero = window.InputBindings.Cast<InputBinding>()
                    .Where(i => commands.InputBindings.Contains(i)).FirstOrDefault();

                if (ibZero != null)
                {
                    window.InputBindings.Remove(ibZero);
                }
            }

            // Recorded in reverse, so adding from the end restores the original order.
            for (var j = commands.InputBindings.Count - 1; j >= 0; --j)
            {
                fe.InputBindings.Add(commands.InputBindings[j]);
            }

            fe.Loaded += FrameworkElement_Loaded;
            fe.Unloaded += FrameworkElement_Unloaded;

            mWindowCommands.Remove(fe);
        }
    }
}
