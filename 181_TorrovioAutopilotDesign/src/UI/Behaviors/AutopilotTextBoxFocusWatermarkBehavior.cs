namespace Torrovio.Autopilot.Design.UI.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Microsoft.Xaml.Behaviors;
    using Torrovio.Core.UI.Controls;
    using Torrovio.Core.UI.Utils;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Behaviour for the autopilot window text box watermark.
    /// </summary>
    public class AutopilotTextBoxFocusWatermarkBehavior : Behavior<RadWatermarkTextBox>
    {
        /// <summary>
        /// Dependency property to identify whether the control focus is required or not.
        /// </summary>
        public static readonly DependencyProperty IsFocusRequiredProperty =
            DependencyProperty.Register(
                "IsFocusRequired",
                typeof(bool),
                typeof(AutopilotTextBoxFocusWatermarkBehavior),
                new PropertyMetadata(false, OnIsFocusRequestedChanged, CoerceIsFocusRequired));

        /// <summary>
        /// Dependency property to identify the watermark for the text box.
        /// </summary>
        public static readonly DependencyProperty WaterMarkProperty = DependencyProperty.Register("WaterMark", typeof(string), typeof(AutopilotTextBoxFocusWatermarkBehavior), new PropertyMetadata(DEFAULT_WATERMARK, OnIsFocusRequestedChanged));

        /// <summary>
        /// Dependency property to identify when enter key is pressed focus should move on to another control.
        /// </summary>
        public static readonly DependencyProperty MoveFocusOnEnterProperty = DependencyProperty.Register("MoveFocusOnEnter", typeof(bool), typeof(AutopilotTextBoxFocusWatermarkBehavior), new PropertyMetadata(true));

        /// <summary>
        /// Default watermark.
        /// </summary>
        private const string DEFAULT_WATERMARK = "Let me know how I can help …";

        /// <summary>
        /// Float widget send button name.
        /// </summary>
        private const string AUTO_PILOT_SEND_BUTTON = "PART_SendButton";

        /// <summary>
        /// Holds a reference to the send button instance.
        /// </summary>
        private TorrovioButton mSendButton;

        /// <summary>
        /// Indicates whether the send button is clicked.
        /// </summary>
        private bool mIsSendButtonClicked;

        /// <summary>
        /// Gets or sets a value indicating whether focus is required.
        /// </summary>
        /// <value>The <see cref="bool"/> instance.</value>
        public bool IsFocusRequired
        {
            get => (bool)this.GetValue(IsFocusRequiredProperty);
            set => this.SetValue(IsFocusRequiredProperty, value);
        }

        /// <summary>
        /// Gets or sets the watermark.
        /// </summary>
        /// <value>The <see cref="string"/> instance.</value>
        public string WaterMark
        {
            get => (string)this.GetValue(WaterMarkProperty);
            set => this.SetValue(WaterMarkProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether focus moves on when enter is pressed.
        /// </summary>
        /// <value>The <see cref="bool"/> instance.</value>
        public bool MoveFocusOnEnter
        {
            get => (bool)this.GetValue(MoveFocusOnEnterProperty);
            set => this.SetValue(MoveFocusOnEnterProperty, value);
        }

        /// <summary>
        /// The send button is not hooked here. It is looked up later, on a visibility change, once
        /// the box is in a window.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewKeyDown += this.AutopilotMessage_OnKeyDown;
            this.AssociatedObject.IsVisibleChanged += this.AutopilotMessage_OnVisibleChanged;
            this.AssociatedObject.IsEnabledChanged += this.AutopilotMessage_OnEnabledChanged;
            this.AssociatedObject.LostKeyboardFocus += this.AutopilotMessage_OnLostKeyboardFocus;
            this.AssociatedObject.GotKeyboardFocus += this.AutopilotMessage_OnGotKeyboardFocus;
            this.AssociatedObject.LostFocus += this.AutopilotMessage_OnLostFocus;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.PreviewKeyDown -= this.AutopilotMessage_OnKeyDown;
            this.AssociatedObject.IsVisibleChanged -= this.AutopilotMessage_OnVisibleChanged;
            this.AssociatedObject.IsEnabledChanged -= this.AutopilotMessage_OnEnabledChanged;
            this.AssociatedObject.LostKeyboardFocus -= this.AutopilotMessage_OnLostKeyboardFocus;
            this.AssociatedObject.GotKeyboardFocus -= this.AutopilotMessage_OnGotKeyboardFocus;
            this.AssociatedObject.LostFocus -= this.AutopilotMessage_OnLostFocus;
            // The send button handler is released, and the reference cleared, only if the button
            // was ever found.
            if (this.mSendButton != null)
            {
                this.mSendButton.PreviewMouseDown -= this.Send_OnPreviewMouseDown;
                this.mSendButton = null;
            }
        }

        /// <summary>
        /// Key down behavioral action.
        /// </summary>
        /// <param name="sender">An object which is a sender.</param>
        /// <param name="e">An KeyEventArgs.</param>
        private void AutopilotMessage_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter counts, and only while keyboard focus is inside this text box.
            if (sender is not RadWatermarkTextBox autopilotMessageTextBox || e.Key != Key.Enter || !autopilotMessageTextBox.IsKeyboardFocusWithin)
            {
                return;
            }

            // Shift+Enter is left to the text box and is not treated as a send.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                return;
            }

            // The send flag is set even when focus is not moved. It is cleared only when the box
            // next gets keyboard focus.
            this.mIsSendButtonClicked = true;
            if (!this.MoveFocusOnEnter)
            {
                return;
            }

            // Focus goes to the send button when one was found. Otherwise it moves to the next
            // element in tab order.
            if (this.mSendButton != null)
            {
                _ = Keyboard.Focus(this.mSendButton);
            }
            else
            {
                _ = autopilotMessageTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Lost focus behavioral action.
        /// </summary>
        /// <param name="sender">An object which is a sender.</param>
        /// <param name="e">An KeyboardFocusChangedEventArgs.</param>
        private void AutopilotMessage_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The check is deferred to ContextIdle so it sees focus after the change has settled.
            // It acts only when the box lost keyboard focus but still holds logical focus.
            _ = Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (!Equals(e.NewFocus, this.AssociatedObject) && this.AssociatedObject.IsEnabled && this.AssociatedObject.IsFocused)
                    {
                        // Text is left in place and focus is kept when there is text or when focus
                        // went to a context menu.
                        if (string.IsNullOrWhiteSpace(this.AssociatedObject.Text) && e.NewFocus is not ContextMenu)
                        {
                            // Clearing the scope's focused element drops the box's logical focus.
                            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this.AssociatedObject), null);
                            // The custom watermark shows only when focus is required and the
                            // watermark is not blank. Otherwise the default shows.
                            if (this.IsFocusRequired && !string.IsNullOrWhiteSpace(this.WaterMark))
                            {
                                this.AssociatedObject.WatermarkContent = this.WaterMark;
                            }
                            else
                            {
                                this.AssociatedObject.WatermarkContent = DEFAULT_WATERMARK;
                            }
                        }
                    }
                }),
            DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Coerces the focus required property, updating the watermark.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="baseValue">The base value.</param>
        /// <returns>The coerced focus required value.</returns>
        private static object CoerceIsFocusRequired(DependencyObject d, object baseValue)
        {
            // The value is returned unchanged. Coercion runs on every set, so the watermark
            // refresh is queued even when the value stays the same.
            AutopilotTextBoxFocusWatermarkBehavior instance = (AutopilotTextBoxFocusWatermarkBehavior)d;
            instance.UpdateWatermark();
            return baseValue;
        }

        /// <summary>
        /// Called when is focus required changed.
        /// </summary>
        /// <param name="d">An object which is a sender.</param>
        /// <param name="e">An DependencyPropertyChangedEventArgs.</param>
        private static void OnIsFocusRequestedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Shared by IsFocusRequired and WaterMark changes. It does nothing unless the behavior
            // is attached and the box is enabled.
            _ = Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    AutopilotTextBoxFocusWatermarkBehavior textBoxBehavior = (AutopilotTextBoxFocusWatermarkBehavior)d;
                    if (textBoxBehavior.AssociatedObject != null && textBoxBehavior.AssociatedObject.IsEnabled)
                    {
                        // When focus is required, a blank watermark falls back to the default and
                        // the window is brought forward.
                        if (textBoxBehavior.IsFocusRequired)
                        {
                            textBoxBehavior.AssociatedObject.WatermarkContent = !string.IsNullOrWhiteSpace(textBoxBehavior.WaterMark) ? textBoxBehavior.WaterMark : DEFAULT_WATERMARK;
                            textBoxBehavior.ActivateWindowAndSetFocus();
                        }
                        else if (string.IsNullOrWhiteSpace(textBoxBehavior.AssociatedObject.Text) || string.IsNullOrWhiteSpace(textBoxBehavior.WaterMark))
                        {
                            textBoxBehavior.AssociatedObject.WatermarkContent = DEFAULT_WATERMARK;
                        }
                    }
                }),
            DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Enabled property change behavioral action.
        /// </summary>
        /// <param name="sender">An object which is a sender.</param>
        /// <param name="e">An DependencyPropertyChangedEventArgs.</param>
        private void AutopilotMessage_OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateWatermark();
        }

        /// <summary>
        /// Visible property change behavioral action.
        /// </summary>
        /// <param name="sender">An object which is a sender.</param>
        /// <param name="e">An DependencyPropertyChangedEventArgs.</param>
        private void AutopilotMessage_OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each visibility change refreshes the watermark. The send button is searched for by
            // name in the window's logical tree until it is found once.
            this.UpdateWatermark();
            if (this.mSendButton != null)
            {
                return;
            }

            this.mSendButton = UIHelper.FindLogicalChild<TorrovioButton>(Window.GetWindow(this.AssociatedObject), AUTO_PILOT_SEND_BUTTON);
            if (this.mSendButton != null)
            {
                this.mSendButton.PreviewMouseDown += this.Send_OnPreviewMouseDown;
            }
        }

        /// <summary>
        /// Gotten keyboard focus behavioral action.
        /// </summary>
        /// <param name="sender">An object which is a sender.</param>
        /// <param name="e">An KeyboardFocusChangedEventArgs.</param>
        private void AutopilotMessage_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Getting focus again resets the send flag, so a later plain focus loss keeps the
            // watermark.
            this.mIsSendButtonClicked = false;
        }

        /// <summary>
        /// Cleans up the text box after send button is clicked.
        /// </summary>
        /// <remarks>
        /// Once the send button is clicked the watermark is set to empty. Because got focus event is invoked before the preview message box state change.
        /// </remarks>
        /// <param name="sender">An object which is a sender.</param>
        /// <param name="e">An RoutedEventArgs.</param>
        private void AutopilotMessage_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // The watermark is emptied only after a send, either by Enter or by pressing the send
            // button.
            if (!this.mIsSendButtonClicked)
            {
                return;
            }

            this.AssociatedObject.WatermarkContent = string.Empty;
        }

        /// <summary>
        /// Preview mouse down is raised before the button takes focus, so the flag is already set
        /// when the box's LostFocus runs.
        /// </summary>
        private void Send_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.mIsSendButtonClicked = true;
        }

        /// <summary>
        /// Updates the watermark based on the control's enabled state and text content.
        /// </summary>
        private void UpdateWatermark()
        {
            _ = Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (this.AssociatedObject == null)
                    {
                        return;
                    }

                    // An enabled box shows the custom watermark, or the default if that is blank.
                    // A disabled empty box shows none, and a disabled box with text keeps its
                    // current watermark.
                    if (this.AssociatedObject.IsEnabled)
                    {
                        this.AssociatedObject.WatermarkContent = !string.IsNullOrWhiteSpace(this.WaterMark) ? this.WaterMark : DEFAULT_WATERMARK;
                        if (this.IsFocusRequired)
                        {
                            this.ActivateWindowAndSetFocus();
                        }
                    }
                    else if (string.IsNullOrWhiteSpace(this.AssociatedObject.Text) && !this.AssociatedObject.IsEnabled)
                    {
                        this.AssociatedObject.WatermarkContent = string.Empty;
                    }
                }),
                DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Activates the window and sets focus to the text box.
        /// </summary>
        private void ActivateWindowAndSetFocus()
        {
            Window window = Window.GetWindow(this.AssociatedObject);
            // The window may be null when the box is not hosted. It is activated before focusing
            // so the box can take keyboard focus.
            window?.Activate();
            _ = this.AssociatedObject.Focus();
            _ = Keyboard.Focus(this.AssociatedObject);
            // The caret is placed after any existing text.
            this.AssociatedObject.CaretIndex = this.AssociatedObject.Text.Length;
        }
    }
}
