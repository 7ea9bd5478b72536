/*
 * Design-time type converter for a WinForms property that names a data member. It shows an empty
 * value as "(none)", turns "(none)" back into null, and offers a closed dropdown of "(none)" plus
 * the column names of the DataGridView's data source. The property grid asks
 * GetStandardValuesSupported and GetStandardValuesExclusive whether to show a fixed list, fills it
 * from GetStandardValues, and uses ConvertTo and ConvertFrom to move between the stored value and
 * its display text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;

namespace Torrovio.Studio.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class ListSourceMemberNameConverter : ReferenceConverter
    {
        /// <summary>
        /// Display text for no selection. ConvertFrom maps it back to null, so a column named
        /// exactly "(none)" cannot be stored by picking it.
        /// </summary>
        private const string NONE = "(none)";
        /// <summary>
        /// The base ReferenceConverter works with references of type IListSource.
        /// </summary>
        public ListSourceMemberNameConverter() : base(typeof(IListSource))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            //converts the value to a display value in the GridView properties
            // so in this case replace the empty string with '(none)'
            if (destinationType == typeof(string))
            {
                // Null and empty text both display as "(none)".
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    return NONE;
                }
                return value == null ? null : value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Conversion from any source type is claimed; values that are not strings are handed
            // to the base converter.
            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {

            string s = value as string;

            if (s != null)
            {
                if (s == NONE)
                {
                    return null;
                }
                else
                {
                    return s;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // A separate ReferenceConverter over IList collects the components known to the design
            // context. The grid's data source is then matched among them by reference.
            ReferenceConverter refConverter = new ReferenceConverter(typeof(IList));
            TypeConverter.StandardValuesCollection baseComponents = refConverter.GetStandardValues(context);

            ArrayList lookupMembers = new ArrayList();
            lookupMembers.Add(NONE);

            // Without a DataGridView instance or a DataSource, the list holds only "(none)".
            object dataSource = (context.Instance as DataGridView)?.DataSource;
            if (dataSource == null)
            {
                return new TypeConverter.StandardValuesCollection(lookupMembers);
            }
            foreach (object obj in baseComponents)
            {
                if (obj != null)
                {
                    // Only the component that is the grid's current data source adds columns;
                    // every other component is skipped.
                    if (obj == dataSource)
                    {
                        ListBindableAttribute lba = (ListBindableAttribute)TypeDescriptor.GetAttributes(obj)[typeof(ListBindableAttribute)];
                        // A data source with no ListBindable attribute, or one marked bindable, is
                        // used; one marked not bindable adds nothing.
                        if (lba == null || lba.ListBindable)
                        {
                            DataColumnCollection columns = null;
                            // Columns come from a DataView's table, a DataTable or a column
                            // collection; other data source kinds add nothing. Example: a
                            // DataTable with columns Id and Name yields "(none)", "Id", "Name".
                            if (obj is DataView view)
                                columns = view.Table?.Columns;
                            else if (obj is DataTable table)
                                columns = table.Columns;
                            else if (obj is DataColumnCollection dataColumns)
                                columns = dataColumns;

                            if (columns != null)
                            {
                                foreach (DataColumn dataColumn in columns)
                                {
                                    lookupMembers.Add(dataColumn.ColumnName);
                                }
                            }
                        }
                    }
                }
            }
            return new TypeConverter.StandardValuesCollection(lookupMembers);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive means the user can only pick from the list, not type free text.
            return true;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
