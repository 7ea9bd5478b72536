using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Offers the cultures a <see cref="CultureInfoData"/> can stand for: the user, invariant and environment
    /// cultures first, then every culture of the machine by display name.
    /// </summary>
    public class CultureInfoDataConverter : TypeConverter
    {
        private static StandardValuesCollection mStandardValues;

        public static StandardValuesCollection StandardValues
        {
            get
            {
                if (mStandardValues == null)
                {
                    var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures)
                        .Where(c => !string.IsNullOrEmpty(c.Name))
                        .OrderBy(c => c.DisplayName)
                        .Select(c => new CultureInfoData(c));
                    mStandardValues = new StandardValuesCollection(new[] { CultureInfoData.UserCulture, CultureInfoData.InvariantCulture, CultureInfoData.EnvironmentCulture }
                        .Concat(cultures).ToArray());
                }
                return mStandardValues;
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return StandardValues;
        }
    }
}
