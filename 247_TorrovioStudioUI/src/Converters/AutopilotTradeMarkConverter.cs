/*
 * WPF binding converter that adds a trademark sign after "Autopilot" in text shown to the user and
 * strips it again when the text flows back to the source.
 */
namespace Torrovio.Studio.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class AutopilotTradeMarkConverter : IValueConverter
    {
        private const string AUTOPILOT_TEXT = "Autopilot";
        private const string AUTOPILOT_TM_TEXT = "Autopilot™";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value comes back as its ToString text, so "Autopilot mode" becomes
            // "Autopilot™ mode"; a null value stays null.
            return value?.ToString()?.Replace(AUTOPILOT_TEXT, AUTOPILOT_TM_TEXT) ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString()?.Replace(AUTOPILOT_TM_TEXT, AUTOPILOT_TEXT) ?? value;
        }
    }
}
