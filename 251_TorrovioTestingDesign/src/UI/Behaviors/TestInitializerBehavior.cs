/*
 * Passes the TestExplorerItemModel of the enclosing TestExplorerMemberControl to a DataContext
 * that implements ITestInitializer. On load, SelectedModel is bound one-way to that control's
 * MemberModel, and every later change to it calls Initialize again through the change callback.
 * Unloading clears the binding.
 */
using System.Windows;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Design.UI.Controls;
using Telerik.Windows.Controls;

namespace Torrovio.Testing.Design.UI.Behaviors
{
    public class TestInitializerBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Identifies the <see cref="SelectedModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedModelProperty =
            DependencyProperty.Register(nameof(SelectedModel), typeof(TestExplorerItemModel), typeof(TestInitializerBehavior),
                new PropertyMetadata(OnSelectedModelChanged));

        public TestExplorerItemModel SelectedModel
        {
            get => (TestExplorerItemModel)GetValue(SelectedModelProperty);
            set => SetValue(SelectedModelProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded += OnUnloaded;
            
            if (AssociatedObject.DataContext is not ITestInitializer initializer)
            {
                return;
            }

            // Without a TestExplorerMemberControl ancestor, no binding is made and Initialize is
            // not called on this load.
            var control = AssociatedObject.ParentOfType<TestExplorerMemberControl>();

            if (control is null)
            {
                return;
            }

            var binding = new Binding("MemberModel")
            {
                Mode = BindingMode.OneWay,
                Source = control
            };

            // Setting the binding already raises OnSelectedModelChanged when the model is not
            // null. The explicit call also covers a null model, which raises no change, so
            // Initialize may receive the same model twice.
            BindingOperations.SetBinding(this, SelectedModelProperty, binding);
            
            initializer.Initialize(SelectedModel);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded -= OnUnloaded;
            
            // Clearing the binding returns SelectedModel to null. This runs
            // OnSelectedModelChanged, which calls Initialize with null if the DataContext is still
            // an initializer.
            BindingOperations.ClearBinding(this, SelectedModelProperty);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            base.OnDetaching();
        }

        private static void OnSelectedModelChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject is not TestInitializerBehavior behavior)
            {
                return;
            }

            if (behavior.AssociatedObject.DataContext is not ITestInitializer initializer)
            {
                return;
            }

            initializer.Initialize((TestExplorerItemModel)eventArgs.NewValue);
        }
    }
}
