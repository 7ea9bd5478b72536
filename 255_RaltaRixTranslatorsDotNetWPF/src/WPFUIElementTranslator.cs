using System;
using System.Windows;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WPF
{
    /// <summary>
    /// Provides the translator for WPF UI elements: the visuals that can be enabled, shown and focused.
    /// </summary>
    public class WPFUIElementTranslator : WPFVisualTranslator
    {
        public WPFUIElementTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        public override Boolean Supports(Object o)
        {
            return o is UIElement;
        }

        /// <summary>
        /// Gets the object of the specified uri as a <typeparamref name="T"/>.
        /// </summary>
        /// <param name="o">The dotnet object.</param>
        /// <returns>The object; null when it is no <typeparamref name="T"/>.</returns>
        protected T GetUIElement<T>(ObjectUri o) where T : class
        {
            return Broker.GetObject(o) as T;
        }

        public override bool GetEnabled(ref ObjectUri o)
        {
            UIElement element = this.GetUIElement<UIElement>(o);
            if (element == null) throw (new ArgumentNullException("o"));
            return element.IsEnabled;
        }

        public override bool GetVisible(ref ObjectUri o)
        {
            UIElement element = this.GetUIElement<UIElement>(o);
            if (element == null) throw (new ArgumentNullException("o"));
            return element.IsVisible;
        }

        public override bool GetFocused(ref ObjectUri o)
        {
            UIElement element = this.GetUIElement<UIElement>(o);
            if (element == null) throw (new ArgumentNullException("o"));
            return element.IsKeyboardFocusWithin;
        }
    }
}
