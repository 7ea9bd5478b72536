/*
 * Supplies a property-grid drop-down of browser profile names for a UniversalWebAdapter property,
 * while still allowing free text to be typed.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using System.ComponentModel;
using System.Linq;

namespace RaltaRix.Adapters.Web.Universal
{
    public class ProfileConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// False keeps the list a suggestion, so values that are not in it are still accepted.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Profile names come from the adapter's browser type and user data directory; any
            // other context falls back to the StringConverter default.
            if (context?.Instance is UniversalWebAdapter adapter)
            {
                var values = BrowserHelper.GetProfileLocations(adapter.BrowserType, MultiProfileHelper.GetUserDataDirectory(adapter)).Select(profile => profile.Name).ToList();
                return new StandardValuesCollection(values);
            }

            return base.GetStandardValues(context);
        }
    }
}
