/*
 * Builds the drop-down list of data sources for a property typed as IListSource. GetStandardValues
 * merges the base converter's IListSource candidates with IList candidates from a second
 * ReferenceConverter. It filters both lists and appends a "(none)" entry. The exclusive flag then
 * limits the choice to exactly that list. ConvertTo shows Type values by their own ToString and
 * leaves every other conversion to ReferenceConverter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using TypeConverter = System.ComponentModel.TypeConverter;

namespace Torrovio.Studio.UI.Converters
{
    [ExcludeFromCodeCoverage]
    public class DataSourceConverter: ReferenceConverter
    {
        /// <summary>
        /// Always appended as the last standard value, so the list offers an empty choice even when
        /// no component qualifies.
        /// </summary>
        private const string NONE = "(none)";

        /// <summary>
        /// Second lookup over IList components, because the base converter only enumerates
        /// IListSource candidates.
        /// </summary>
        private readonly ReferenceConverter mListConverter = new ReferenceConverter(typeof(IList));
        /// <summary>
        /// Constructor 
        /// </summary>
        public DataSourceConverter()
            : base(typeof(IListSource))
        {
        }
        /// <summary>
        /// It will convert the managed node to string
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A Type value is shown by its own name; any other value, or any non-string
            // destination, goes to the reference-name logic of the base class.
            if ((destinationType == typeof(string)) && (value as Type) != null)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        /// <summary>
        /// It will convert all the standard values of the keys that are set on the property under a null check
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Copied into an ArrayList so the DataTable check below can ask whether a table's
            // owning DataSet is also among the candidates.
            var values = new ArrayList(base.GetStandardValues(context));
            TypeConverter.StandardValuesCollection listValues = mListConverter.GetStandardValues(context);
            var validValues = new ArrayList();
            // Removes the instance which is bound to the property value from standard values.
            BindingSource bindingSourceInstance = context.Instance as BindingSource;

            // Further refine our list of data-sources - filter out types which
            // are not bindable (per their ListBindableAttribute.Yes value),
            // and also datasets if their respective tableadapters are present
            // in the collection.
            foreach (var source in values)
            {
                if ((source == null) || (!IsListBindable(source)))
                {
                    continue;
                }

                // Skips the BindingSource being edited, so it is never offered as its own data
                // source.
                if ((bindingSourceInstance != null) && (bindingSourceInstance == source))
                {
                    continue;
                }

                // Despite its name, this variable holds a DataTable. A table is dropped when its
                // DataSet is already listed, so for a set holding tables A and B only the set
                // appears.
                var dataSet = source as DataTable;
                if (dataSet != null && values.Contains(dataSet.DataSet))
                {
                    continue;
                }
                validValues.Add(source);
            }

            // Secondly, add a new refined list of "IList" components to our
            // final list.
            foreach (var comp in listValues)
            {
                if (comp != null)
                {
                    // IList candidates pass the same bindability and self-reference checks, but no
                    // DataSet pruning is applied to them.
                    if ((IsListBindable(comp)) &&
                        ((bindingSourceInstance == null) || (bindingSourceInstance != comp)))
                    {
                        validValues.Add(comp);
                    }
                }

            }
            validValues.Add(NONE);
            return new TypeConverter.StandardValuesCollection(validValues);
        }
        /// <summary>
        /// Overriding this method for creating bool value which executed on the control creation.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // True makes the list the only way to choose a value; typed text that is not in it is
            // not accepted.
            return true;
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Checks whether the component is not marked as non-bindable by its ListBindableAttribute.
        /// </summary>
        /// <param name="component">The component.</param>
        private static bool IsListBindable(object component)
        {
            // Reads attributes through TypeDescriptor. A component without ListBindableAttribute
            // counts as bindable; only ListBindable false excludes it.
            ListBindableAttribute listBindable = (ListBindableAttribute)TypeDescriptor.GetAttributes(component)[typeof(ListBindableAttribute)];
            return listBindable == null || listBindable.ListBindable;
        }
    }
}
