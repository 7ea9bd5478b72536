/*
 * Translates WPF Button instances for the virtual broker. It recognises buttons, reports the
 * adapter type names and reads their content text. It performs click, double-click and right-click
 * on a control looked up from an ObjectUri, and forwards the button's routed events to the broker
 * as named virtual events. Every action method first resolves the control with GetUIElement and
 * throws ArgumentNullException when the URI does not resolve to a Button. SubscribeToEvents and
 * UnSubscribeToEvents must be called as a pair on the same instance so each handler is attached
 * once and removed again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MouseButton = System.Windows.Input.MouseButton;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFButtonTranslator : WPFContentControlTranslator, Adapters.DotNet.Interfaces.IWPFButton
    {
        #region Constructor
        public WPFButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {

        }
        #endregion Constructor

        #region Overrides

        /// <summary>
        /// Only a Button or a subclass of it passes; null and any other object yield false, which
        /// also makes the two name methods below return empty strings.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            Button button = o as Button;
            if (button != null)
            {
                return true;

            }
            return false;
        }

        /// <summary>
        /// The result is an assembly-qualified interface name; an empty string signals an
        /// unsupported object rather than an error.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFButton, RaltaRix.Adapters.DotNet.Interfaces";
            return string.Empty;

        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.Button, RaltaRix.Adapters.DotNet";
            return string.Empty;
        }

        public override string GetText(ref ObjectUri o)
        {
            Button button = GetUIElement<Button>(o);

            // A URI that resolves to nothing and a URI that resolves to a non-Button both end
            // here, reported as a bad o argument.
            if (button == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            return TextHelper.GetContentControlText(button);
        }

        public override string GetTextBuffer(ref ObjectUri o, int bufferSize)
        {
            // Text comes from GetText, so the same ArgumentNullException applies. Example: content
            // "Submit" with bufferSize 3 gives "Sub", while bufferSize 10 returns all six
            // characters. A negative bufferSize makes Substring throw ArgumentOutOfRangeException.
            string content = GetText(ref o);
            if (content.Length > bufferSize)
                return content.Substring(0, bufferSize);
            return content;
        }


        public override void PerformClick(ref ObjectUri o)
        {

            Button button = GetUIElement<Button>(o);

            if (button == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // The click is delegated to ReflectionHelper rather than raised as mouse input here,
            // so no mouse routing takes place.
            ReflectionHelper.ButtonOnClick(button);
        }

        public override void PerformDoubleClick(ref ObjectUri o)
        {

            Button button = GetUIElement<Button>(o);

            if (button == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // With a command bound, the command runs directly with the button's CommandParameter,
            // and DoubleClick is thrown by calling the handler itself. No routed event is raised,
            // so DoubleClicking is not thrown on this path.
            ICommand command = button.Command;

            if (command != null)
            {
                command.Execute(button.CommandParameter);
                OnMouseDoubleClick(button, null);
            }
            else
            {
                // Without a command, a real MouseDoubleClick routed event is raised with the
                // current tick count as its timestamp; it reaches OnMouseDoubleClick only if
                // events are subscribed.
                button.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = Control.MouseDoubleClickEvent, Source = button });
            }
        }

        public override void PerformRightClick(ref ObjectUri o)
        {

            Button button = GetUIElement<Button>(o);

            if (button == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            // Right-click is simulated as a single MouseDown routed event carrying the right
            // button; no mouse-up follows, so OnPreviewMouseButtonUp never sees it.
            var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Right);
            args.RoutedEvent = UIElement.MouseDownEvent;

            button.RaiseEvent(args);
        }

        #endregion Overrides

        #region VirtualEvents

        public override void SubscribeToEvents(object o)
        {
            // The base class subscribes first, so a non-Button throws only after the base
            // subscription has already been made.
            base.SubscribeToEvents(o);

            Button button = o as Button;
            if (button == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            // Wire up the event handlers
            button.Click += OnClick;
            button.MouseDoubleClick += OnMouseDoubleClick;
            button.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            button.PreviewMouseUp += OnPreviewMouseButtonUp;
            button.PreviewKeyUp += OnPreviewKeyUp;

        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            Button button = o as Button;
            if (button == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            // Unsubscribe the event handlers
            button.Click -= OnClick;
            button.MouseDoubleClick -= OnMouseDoubleClick;
            button.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            button.PreviewMouseUp -= OnPreviewMouseButtonUp;
            button.PreviewKeyUp -= OnPreviewKeyUp;

        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The OriginalSource test discards Click events whose origin is not a Button.
            if (this.Supports(e.OriginalSource))
            {
                base.ThrowEvent(base.Broker.GetIdFromObject(sender),
                    "Click");
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            base.ThrowEvent(base.Broker.GetIdFromObject(sender),
               "DoubleClick");

        }
        private void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            base.ThrowEvent(base.Broker.GetIdFromObject(sender),
               "DoubleClicking");

        }

        private void OnPreviewMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only left-button single clicks report Clicking. ThrowEvent's return value becomes
            // Handled, and true stops later handlers on the route from seeing the mouse-up.
            if (this.Supports(e.OriginalSource))
            {
                // SingleClick
                if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount == 1))
                {
                    e.Handled = base.ThrowEvent(base.Broker.GetIdFromObject(sender), "Clicking");
                }
            }
        }

        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Space is the keyboard gesture that clicks a button, so it reports Clicking
            // just like a left mouse-up, under the same Handled rule.
            if (this.Supports(e.OriginalSource) && e.Key == Key.Space)
            {
                e.Handled = base.ThrowEvent(base.Broker.GetIdFromObject(sender), "Clicking");
            }
        }

        #endregion VirtualEvents
    }
}
