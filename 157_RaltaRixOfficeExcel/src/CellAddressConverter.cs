namespace RaltaRix.Office.Excel
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Shows a CellAddress as its address text ("B3") and reads it back from such text.
    /// </summary>
    public class CellAddressConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string address)
                return string.IsNullOrWhiteSpace(address) ? null : CellAddress.FromString(address.Trim());

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is CellAddress cell)
                return cell.Address;

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
