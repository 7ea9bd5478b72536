/*
 * Attaches to a RadWatermarkTextBox and keeps its WatermarkContent and focus in line with
 * IsFocusRequired and WaterMark. Visibility, enablement and IsFocusRequired changes all queue
 * their work on the dispatcher at ContextIdle, so the checks read the control's state after
 * higher-priority work has run. When enabled, the watermark is applied and, if focus is required,
 * the window is activated and the caret is placed at the end. When disabled and empty, the
 * watermark is blanked. Losing keyboard focus while empty clears the scope's logical focus and
 * restores the watermark.
 */
using Microsoft.Xaml.Behaviors;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Torrovio.Studio.UI.Behaviors
{
    /// <summary>
    /// A reusable across the behaviors to set the invisible watermark text when the control <see cref="RadWatermarkTextBox"/>  is 
    /// losing focus and bring back the watermark text as well when the focus is gained on the control based on the <see cref="IsFocusRequired"/> value.
    /// 
    /// This behavior class has been used across the dialogs where the <see cref="RadWatermarkTextBox"/>  is required to be dragged 
    /// to gain focus rather than just pressing the Tab key. 
    /// </summary>
    public class WatermarkTextBoxFocusBehavior : Behavior<RadWatermarkTextBox>
    {
        #region fields

        /// <summary>
        /// Gets or sets the value indicating if this instance would need to focussed or not when the associated object's Visible property is set.
        /// </summary>
        public bool IsFocusRequired
        {
            get
            {
                return (bool)this.GetValue(IsFocusRequiredProperty);
            }
            set
            {
                this.SetValue(IsFocusRequiredProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating watermark value
        /// </summary>
        public string WaterMark
        {
            get
            {
                return (string)this.GetValue(WaterMarkProperty);
            }
            set
            {
                this.SetValue(WaterMarkProperty, value);
            }
        }

        /// <summary>
        /// IsFocusRequired dependency property
        /// </summary>
        public static readonly DependencyProperty IsFocusRequiredProperty =
           DependencyProperty.Register("IsFocusRequired", typeof(bool), typeof(WatermarkTextBoxFocusBehavior), new PropertyMetadata(false, OnIsFocusRequestedChanged));

        /// <summary>
        /// WaterMark dependency property
        /// </summary>
        public static readonly DependencyProperty WaterMarkProperty =
            DependencyProperty.Register("WaterMark", typeof(string), typeof(WatermarkTextBoxFocusBehavior));
        #endregion

        #region protected Overidden Method 
        /// <summary>
        /// Called when the Behavior for this object is attached to the <see cref="RadWatermarkTextBox"/> 
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.IsVisibleChanged += this.OnVisibleChanged;
            this.AssociatedObject.IsEnabledChanged += this.OnEnabledChanged;
            this.AssociatedObject.LostKeyboardFocus += this.OnLostKeyboardFocus;
        }

        /// <summary>
        /// Called when the Behavior for this object is detached from the <see cref="RadWatermarkTextBox"/> 
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.IsVisibleChanged -= this.OnVisibleChanged;
            this.AssociatedObject.IsEnabledChanged -= this.OnEnabledChanged;
            this.AssociatedObject.LostKeyboardFocus -= this.OnLostKeyboardFocus;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Called when there is a lost keyboard focus event for the associated object.
        /// </summary>
        /// <param name="sender">Represents the sender object</param>
        /// <param name="e">Represents the keyboard event args</param>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The check is deferred until the focus change has finished, and the captured
            // e.NewFocus is read at that later time.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Acts only when focus went elsewhere (not to a ContextMenu, so opening the box's
                // menu is ignored), the box is enabled, it still holds logical focus, and its text
                // is empty or whitespace.
                if (e.NewFocus != this.AssociatedObject && this.AssociatedObject.IsEnabled && this.AssociatedObject.IsFocused && string.IsNullOrWhiteSpace(this.AssociatedObject.Text) && !(e.NewFocus is ContextMenu))
                {
                    // Clearing the scope's focused element drops the logical focus that outlives
                    // keyboard focus, so the box no longer reports IsFocused.
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this.AssociatedObject), null);
                    if (this.IsFocusRequired && !string.IsNullOrWhiteSpace(this.WaterMark))
                    {
                        this.AssociatedObject.WatermarkContent = this.WaterMark;
                    }
                }
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Static callback registered in the property metadata; d is the behavior whose
        /// IsFocusRequired changed.
        /// </summary>
        private static void OnIsFocusRequestedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var instance = (WatermarkTextBoxFocusBehavior)d;
                // With no associated object (not yet attached or already detached), or when
                // disabled, the change does nothing.
                if (instance.AssociatedObject is not null && instance.AssociatedObject.IsEnabled)
                {
                    if (instance.IsFocusRequired)
                    {
                        // A blank WaterMark becomes an empty string, for example "  " gives "".
                        instance.AssociatedObject.WatermarkContent = !string.IsNullOrWhiteSpace(instance.WaterMark) ? instance.WaterMark : string.Empty;
                        instance.ActivateWindowAndSetFocus();
                    }
                    else
                    {
                        // When focus is no longer required, the watermark is restored only over
                        // empty text, and WaterMark is assigned unchanged here.
                        if (string.IsNullOrWhiteSpace(instance.AssociatedObject.Text))
                        {
                            instance.AssociatedObject.WatermarkContent = instance.WaterMark;
                        }
                    }
                }
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Called when there is a IsEnabled changed event fired from the <see cref="RadWatermarkTextBox"/> associated with the behavior class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) => this.UpdateWatermark();

        /// <summary>
        /// Called when there is a IsVisible event fired from the <see cref="RadWatermarkTextBox"/> associated with the behavior class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => this.UpdateWatermark();

        /// <summary>
        /// Updates the Watermark value for the <see cref="RadWatermarkTextBox"/> based on its enabled property and the <see cref="IsFocusRequired"/> property
        /// </summary>
        private void UpdateWatermark()
        {
            // Shared by the IsEnabled and IsVisible handlers, so both kinds of change run the same
            // deferred logic.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this.AssociatedObject.IsEnabled)
                {
                    // When enabled, the watermark is applied regardless of the current text.
                    this.AssociatedObject.WatermarkContent = !string.IsNullOrWhiteSpace(this.WaterMark) ? this.WaterMark : string.Empty;
                    if (this.IsFocusRequired)
                    {
                        this.ActivateWindowAndSetFocus();
                    }
                }
                else if (string.IsNullOrWhiteSpace(this.AssociatedObject.Text) && !this.AssociatedObject.IsEnabled)
                {
                    // A disabled, empty box shows an empty watermark.
                    this.AssociatedObject.WatermarkContent = string.Empty;
                }
            }, DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// Activates the focus of the application on the given control. 
        /// </summary>
        private void ActivateWindowAndSetFocus()
        {
            // GetWindow yields null when the box is not hosted in a window, and in that case
            // activation is skipped.
            var window = Window.GetWindow(this.AssociatedObject);
            window?.Activate();
            this.AssociatedObject.Focus();
            Keyboard.Focus(this.AssociatedObject);
            // Puts the caret after the last character; for example, text "abc" gives CaretIndex 3.
            this.AssociatedObject.CaretIndex = this.AssociatedObject.Text.Length;
        }
        #endregion

    }
}
