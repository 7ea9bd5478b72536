/*
 * Watches the attached element's bindings and, whenever one pushes a value back to its source,
 * marks the DataRow behind the enclosing grid row as modified and raises ValueChanged. The
 * handlers are added on Loaded and removed on Unloaded, and Loaded is hooked again, so a control
 * that is unloaded and reloaded keeps working without duplicate handlers. SourceUpdated only fires
 * for bindings that set NotifyOnSourceUpdated to true.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using Telerik.Windows.Controls;



namespace Torrovio.Studio.Debugging.UI.Behaviors
{
    /// <summary>
    /// This behavior is responsible for checking if cell value is changed
    /// </summary>
    public class DataGridCellValueChangedBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Bindable flag that is set to true after each source update of a row-backed cell.
        /// </summary>
        public static readonly DependencyProperty ValueChangedProperty = DependencyProperty.Register("ValueChanged", typeof (bool), typeof (DataGridCellValueChangedBehavior), null);

        public bool ValueChanged
        {
            get => (bool) GetValue(ValueChangedProperty);
            set => SetValue(ValueChangedProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
            Binding.AddSourceUpdatedHandler(AssociatedObject, OnValueChanged);
        }

        private void OnValueChanged(object sender, DataTransferEventArgs e)
        {
            // Nothing happens unless the element sits inside a DataGridRow whose item is a
            // DataRowView, such as a grid bound to a DataTable.
            if (!(AssociatedObject.GetVisualParent<DataGridRow>()?.Item is DataRowView rowView))
            {
                return;
            }

            // Resetting to false first makes the later true a real value change, so a binding
            // still gets notified on the second and later edits.
            ValueChanged = false;
            // AcceptChanges leaves the row Unchanged, which DataRow.SetModified requires; the row
            // ends as Modified, with the edited values now also kept as its original values.
            rowView.Row?.AcceptChanges();
            rowView.Row?.SetModified();
            ValueChanged = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded -= OnUnloaded;
            Binding.RemoveSourceUpdatedHandler(AssociatedObject, OnValueChanged);
            AssociatedObject.Loaded += OnLoaded;
        }
    }
}
