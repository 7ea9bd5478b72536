using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Services;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Type converter for the OM Type
    /// </summary>
    public class ParameterInstanceTypeConverter : TypeConverter
    {
        internal const string NULL_INSTANCE = "Null";
        internal const string DEFAULT_INSTANCE = "Empty";

        /// <summary>
        /// Gets whether there's a list of standard values for this instance
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>Whether there's a list of standard values</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Gets whether the list of standard values is exclusive
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>whether the list is exclusive</returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive, so the grid only accepts names from the list.
            return true;
        }

        /// <summary>
        /// Gets the list of standard values for the instance
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>The list of standard values</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<StandardValueEntry> values = this.GetStandardValueInternal(context);

            // Create a list of the entry names
            return new StandardValuesCollection(values.Select(entry => entry.Name).ToList());
        }

        /// <summary>
        /// Checks if the Converter can convert from the original to the destination.
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext being used</param>
        /// <param name="destinationType">The Destination type to check</param>
        /// <returns>True if can convert</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Checks if the Converter can convert from the type.
        /// </summary>
        /// <param name="context">The  ITypeDescriptorContext being used</param>
        /// <param name="sourceType">Source Value</param>
        /// <returns>True if can convert</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts to a string value
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext being used</param>
        /// <param name="culture">The CultureInfo being used</param>
        /// <param name="value">the value to convert from</param>
        /// <param name="destinationType">The Destination type</param>
        /// <returns>the converted value</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value == null)
                {
                    return NULL_INSTANCE;
                }

                var values = this.GetStandardValueInternal(context);
                // Matching is by reference, not Equals. An equal but separate object is not found
                // here and falls through to ToString.
                var entryValue = values.FirstOrDefault(entry => entry.Value == value);

                if (entryValue != null)
                {
                    return entryValue.Name;
                }

                return value.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts from a string value
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext being used</param>
        /// <param name="culture">The CultureInfo being used</param>
        /// <param name="value">the value to convert from</param>
        /// <returns>the converted value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is String entryName)
            {
                var names = this.GetStandardValueInternal(context);
                // Names match ignoring case, and the first match wins. Two automators with the
                // same name and alias give duplicate names, and only the earlier entry can be
                // chosen.
                var entryValue = names.FirstOrDefault(entry => string.Equals(entry.Name, entryName, StringComparison.OrdinalIgnoreCase));

                if (entryValue != null)
                {
                    return entryValue.Value;
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Gets the list of standard values for the instance
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>The list of standard values</returns>
        private List<StandardValueEntry> GetStandardValueInternal(ITypeDescriptorContext context)
        {
            var standardValues = new List<StandardValueEntry>();

            Type propertyType = context?.PropertyDescriptor?.PropertyType;

            // Without a property type the list is empty. ConvertFrom then passes every string to
            // the base converter.
            if (propertyType == null)
            {
                return standardValues;
            }

            standardValues.Add(new StandardValueEntry(ParameterInstanceTypeConverter.NULL_INSTANCE, null));

            StandardValueEntry defaultValue = null;

            // Activator.CreateInstance needs a parameterless constructor, so the default entry is
            // only added when this check holds.
            if (propertyType.IsComplexWithDefaultConstructor())
            {
                defaultValue = new StandardValueEntry(ParameterInstanceTypeConverter.DEFAULT_INSTANCE, this.GetDefaultInstance(propertyType, false));
                standardValues.Add(defaultValue);
            }

            var instance = context.Instance;

            if (instance is global::RaltaRix.Automation.IAutomator automator)
            {
                var componentIndexService = automator.Site.GetService<IComponentIndexService>(true);
                var testDataService = automator.Site.GetService<ITestDataService>(true);

                // The current automator's data comes first, because true sorts before false when
                // descending. The rest follow in case-insensitive identity order, so its outputs
                // win name clashes.
                var testData = testDataService.GetAllTestData().OrderByDescending(testDataSet => testDataSet.Key == automator.Id).ThenBy(testDataSet => ((ComponentIdentity)testDataSet.Key).ToString(), StringComparer.OrdinalIgnoreCase);

                foreach (var automatorData in testData)
                {
                    var automatorName = componentIndexService.GetName(automatorData.Key);

                    foreach (var testDataEntry in automatorData.Value)
                    {
                        // Only output parameters with a recorded non-null value are offered.
                        var dataValues = testDataEntry.ParamTestDataEntries.Where(p => !p.IsIn && p.Value != null);

                        foreach (var dataValue in dataValues)
                        {
                            // The declared type is preferred, with the runtime type of the value
                            // used only when none is recorded.
                            var actualType = dataValue.Type ?? dataValue.Value.GetType();

                            if (propertyType.IsAssignableFrom(actualType))
                            {
                                // For example, automator "Login" with alias "Result" gives
                                // "Login.Result".
                                standardValues.Add(new StandardValueEntry(automatorName + "." + dataValue.AliasName, dataValue.Value));
                            }
                        }
                    }
                }

                // Values are compared by reference. If a recorded output is the same object as the
                // cached default, the two entries could not be told apart, so the default is
                // rebuilt as a fresh object. The count is more than 1 because the default entry
                // always matches itself once.
                if (defaultValue != null && standardValues.Count(v => v.Value == defaultValue.Value) > 1)
                {
                    defaultValue.Value = this.GetDefaultInstance(propertyType, true);
                }
            }

            return standardValues;
        }

        private object GetDefaultInstance(Type propertyType, bool regenerate)
        {
            // The cache is static and shared by every converter instance, so all access to it goes
            // through this lock.
            lock (ParameterInstanceTypeConverter.mLock)
            {
                // The cached default must stay the same object across calls. Otherwise the object
                // returned for "Empty" by ConvertFrom would not be found again by reference in
                // ConvertTo.
                if (!regenerate && ParameterInstanceTypeConverter.mDefaultValues.TryGetValue(propertyType, out var defaultValue))
                {
                    return defaultValue;
                }

                // Dictionary.Add throws on an existing key, so the old entry is removed first when
                // regenerating.
                ParameterInstanceTypeConverter.mDefaultValues.Remove(propertyType);

                defaultValue = Activator.CreateInstance(propertyType);
                ParameterInstanceTypeConverter.mDefaultValues.Add(propertyType, defaultValue);
                return defaultValue;
            }
        }

        private static readonly Dictionary<Type, object> mDefaultValues = new Dictionary<Type, object>();
        private static readonly object mLock = new object();

        private class StandardValueEntry
        {
            public StandardValueEntry(string name, object value)
            {
                this.Name = name;
                this.Value = value;
            }

            public string Name { get; }

            /// <summary>
            /// Settable only so the default entry can take a regenerated object.
            /// </summary>
            public object Value { get; set; }

            public override string ToString()
            {
                return this.Name;
            }
        }
    }
}
