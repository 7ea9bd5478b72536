using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;

namespace Torrovio.Controls.Design.UI.Converters
{
    /// <summary>
    /// Gives the value of one column of a table row: the row comes as the binding's value, the column name as
    /// its parameter. A binding by column name does not go through a property path, so column names with dots,
    /// brackets or slashes show their values too.
    /// </summary>
    public class DataRowColumnValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is not string columnName)
                return null;

            if (value is DataRowView rowView)
                value = rowView.Row;

            if (value is DataRow row && row.Table.Columns.Contains(columnName))
                return row[columnName];

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
