/*
 * Offers the UseKeysOrQuery values to a designer drop-down and drops UseQuery unless the
 * MatchControl being edited reports CanSupportQuery. The full and filtered collections are built
 * together on the first call and reused afterwards, and each call picks between them from the
 * current instance.
 */
using RaltaRix.Adapters;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using System;
using System.ComponentModel;
using System.Linq;

namespace Torrovio.Applications.Converters
{
    public class UseKeysOrQueryConverter : EnumConverter
    {
        private StandardValuesCollection mUnfilteredValues = null;
        private StandardValuesCollection mFilteredValues = null;

        public UseKeysOrQueryConverter() : base(typeof(UseKeysOrQuery))
        {
        }

        public UseKeysOrQueryConverter(Type type) : base(type)
        {
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Rationale: Hides the 'Query' option from the use query.
            bool hideQuery = true;

            // Values is the base converter's cached list and stays null until
            // base.GetStandardValues fills it, so this block runs only once.
            if(Values == null)
            {
                var preValues = base.GetStandardValues(context);
                mUnfilteredValues = preValues;

                // Filter the options
                var enumValues = preValues.Cast<object>()
                    .Where(enumObj => enumObj is UseKeysOrQuery useKeysOrQueryObj && useKeysOrQueryObj != UseKeysOrQuery.UseQuery)
                    .ToList();

                mFilteredValues = new StandardValuesCollection(enumValues);
            }

            // With no context or a non-MatchControl instance, hideQuery keeps its true default and
            // the filtered list is returned.
            if (context?.Instance is MatchControl matchControl)
            {
                hideQuery = !matchControl.CanSupportQuery;
            }

            if (!hideQuery)
            {
                return mUnfilteredValues;
            }

            return mFilteredValues;
        }


    }
}
