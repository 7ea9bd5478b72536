using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Adapters.Web.Universal.Electron
{
    /// <summary>
    /// Shows an <see cref="ElectronConfiguration"/> in the property grid as an expandable object whose line is the
    /// path of the Electron application (written from its use on ElectronConfiguration).
    /// </summary>
    public class ElectronConfigurationConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ElectronConfiguration configuration)
            {
                return configuration.Path?.FilePath ?? string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
