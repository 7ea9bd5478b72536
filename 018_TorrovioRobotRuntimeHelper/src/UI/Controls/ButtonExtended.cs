/*
 * Wraps an inner Button in a user control. Reads and writes of the button's content, brushes and
 * enabled state go through the dispatcher, and the button's clicks are relayed as this control's
 * own Click event. Dispose detaches every Click subscriber and the inner handler, so the control
 * stops relaying after it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torrovio.RobotRuntimeHelper.UI.Controls
{
    public partial class ButtonExtended : UserControl, IDisposable
    {
        #region Properties

        /// <summary>
        /// These members hide the UserControl properties of the same name, so they take effect only
        /// when reached through a ButtonExtended reference; a base-typed reference reaches the base
        /// properties instead.
        /// </summary>
        public object Content
        {
            get
            {
                object content = null;
                // Dispatcher.Invoke runs the lambda synchronously on the control's thread, so a
                // caller on another thread blocks until the value has been read or written.
                Dispatcher.Invoke(() =>
                {
                    content = Button.Content;
                });
                return content;
            }
            set
            {
                Dispatcher.Invoke(() =>
                {
                    Button.Content = value;
                });
            }
        }

        public Brush Background
        {
            get
            {
                Brush content = null;
                Dispatcher.Invoke(() =>
                {
                    content = Button.Background;
                });
                return content;
            }
            set
            {
                Dispatcher.Invoke(() =>
                {
                    Button.Background = value;
                });
            }
        }

        public Brush Foreground
        {
            get
            {
                Brush content = null;
                Dispatcher.Invoke(() =>
                {
                    content = Button.Foreground;
                });
                return content;
            }
            set
            {
                Dispatcher.Invoke(() =>
                {
                    Button.Foreground = value;
                });
            }
        }

        /// <summary>
        /// Reads and writes only the inner button's IsEnabled, not the user control's own
        /// IsEnabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                var isEnabled = false;
                Dispatcher.Invoke(() =>
                {
                    isEnabled = Button.IsEnabled;
                });
                return isEnabled;
            }
            set
            {
                Dispatcher.Invoke(() =>
                {
                    Button.IsEnabled = value;
                });
            }
        }

        #endregion

        #region Events

        public event EventHandler<RoutedEventArgs> Click;

        #endregion

        #region Constructor

        public ButtonExtended()
        {
            InitializeComponent();
            Button.Click += Button_Click;
        }


        #endregion

        #region Event(s)

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender is replaced by this control, so handlers can read its Tag.
            Click?.Invoke(this, e);
        }

        #endregion

        #region Members

        public void Dispose()
        {
            if (Click != null)
            {
                // GetInvocationList returns a copy, so removing handlers while looping over it is
                // allowed.
                foreach (var @delegate in Click.GetInvocationList())
                {
                    Click -= (EventHandler<RoutedEventArgs>)@delegate;
                }
            }
            Button.Click -= Button_Click;
        }

        #endregion
    }
}
