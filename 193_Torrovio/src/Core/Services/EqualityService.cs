using System;
using System.Collections;
using System.Linq;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Tells whether two values are equal, as the recorders need it to see whether a recorded value changed:
    /// a value of another type is first converted into the type of the first value, strings are compared with
    /// or without case, and collections item by item.
    /// </summary>
    [Service(typeof(IEqualityService), ServiceType.Singleton, SupportedContainers.All)]
    public class EqualityService : IEqualityService
    {
        private readonly ITypeConversionService mTypeConversionService;

        public EqualityService(ITypeConversionService typeConversionService)
        {
            mTypeConversionService = typeConversionService;
        }

        /// <inheritdoc/>
        public bool CheckEquality(object value1, object value2, bool ignoreCase)
        {
            if (value1 == null || value2 == null)
            {
                return value1 == null && value2 == null;
            }

            if (value1.GetType() != value2.GetType())
            {
                value2 = mTypeConversionService.ConvertTo(value2, value1.GetType());
            }

            if (value1 is string text1 && value2 is string text2)
            {
                return string.Equals(text1, text2, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }

            if (value1 is IEnumerable items1 && value2 is IEnumerable items2)
            {
                var list1 = items1.Cast<object>().ToList();
                var list2 = items2.Cast<object>().ToList();
                return list1.Count == list2.Count && list1.Zip(list2, (item1, item2) => CheckEquality(item1, item2, ignoreCase)).All(equal => equal);
            }

            return value1.Equals(value2);
        }
    }
}
