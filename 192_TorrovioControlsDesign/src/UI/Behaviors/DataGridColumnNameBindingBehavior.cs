using Microsoft.Xaml.Behaviors;
using Torrovio.Controls.Design.UI.Converters;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torrovio.Controls.Design.UI.Behaviors
{
    public class DataGridColumnNameBindingBehavior : Behavior<DataGrid>
    {
        private static readonly DataRowColumnValueConverter mColumnValueConverter = new DataRowColumnValueConverter();

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.AutoGeneratingColumn += OnAutoGeneratingColumn;
        }

        protected override void OnDetaching()
        {
            // Unsubscribes before base detach, while AssociatedObject is still set.
            this.AssociatedObject.AutoGeneratingColumn -= OnAutoGeneratingColumn;
            base.OnDetaching();
        }

        private void OnAutoGeneratingColumn(object? sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Columns that are not bound columns, such as template columns, keep their generated
            // setup.
            if(e.Column is not DataGridBoundColumn gridColumn)
            {
                return;
            }
            gridColumn.Binding = new Binding() { Converter = mColumnValueConverter, ConverterParameter = e.PropertyName};
        }
    }
}
