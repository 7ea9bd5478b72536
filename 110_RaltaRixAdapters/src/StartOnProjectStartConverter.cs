/*
 * Boolean converter for an Adapter property in the designer. When the instance is an Adapter in
 * design mode whose StartMyDay option is not None, it shows a not-applicable message naming that
 * option instead of the value and stops offering the standard true/false values. In every other
 * case it behaves as the plain BooleanConverter.
 */
using System.ComponentModel;
using Torrovio.RaltaRix;
using StartMyDay = RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Design;

namespace RaltaRix.Adapters
{
    public class StartOnProjectStartConverter : BooleanConverter
    {
        /// <summary>
        /// The placeholder receives the adapter's current StartMyDay value.
        /// </summary>
        private const string NOT_APPLICABLE_MESSAGE = "N/A. StartMyDay is set to '{0}'";

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
        {
            // The message replaces the normal text whatever destinationType is requested.
            if (this.DisableStartOnProjectStart(context, out Adapter adapter))
            {
                return string.Format(NOT_APPLICABLE_MESSAGE, adapter.StartMyDay);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (this.DisableStartOnProjectStart(context, out Adapter adapter))
            {
                return false;
            }

            return base.GetStandardValuesSupported(context);
        }

        /// <summary>
        /// True only when a context is given, its Instance is an Adapter, that adapter is in design
        /// mode, and its StartMyDay is not None; adapter may stay set when a later check returns
        /// false.
        /// </summary>
        private bool DisableStartOnProjectStart(ITypeDescriptorContext context, out Adapter adapter)
        {
            adapter = null;
            if (context == null)
            {
                return false;
            }

            adapter = context.Instance as Adapter;
            if (adapter == null)
            {
                return false;
            }
            if (!ComponentSite.InDesignMode(adapter))
            {
                return false;
            }
            if (adapter.StartMyDay == StartMyDay.StartOptions.None)
            {
                return false;
            }
            return true;
        }
    }

}
