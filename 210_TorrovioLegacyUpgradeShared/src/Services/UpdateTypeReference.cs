/*
 * Replaces an XML attribute's value with a new value when the current value contains the old one,
 * compared case-insensitively, and logs each replacement. The whole attribute value is replaced,
 * not only the matched part.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Torrovio.RaltaRix;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    /**
     * This class will replace the type reference in the given type object from oldValue to newValue
     * */
    [Service(typeof(IUpdateTypeReference))]
    public class UpdateTypeReference : IUpdateTypeReference
    {
        private readonly IConsoleLogger mLogger;

        public UpdateTypeReference(IConsoleLogger logger)
        {
            mLogger = logger;
        }
        /**
         * oldValue : Minor version to update
         * newValue : Minor version replaced if exists
         */
        public bool ReplaceTypeValue(XAttribute type, string oldValue, string newValue)
        {
            if (string.IsNullOrWhiteSpace(oldValue))
            {
                throw new ArgumentNullException(nameof(oldValue));
            }

            if (string.IsNullOrWhiteSpace(newValue))
            {
                throw new ArgumentNullException(nameof(newValue));
            }
            if (type != null)
            {
                // For example, the value "Lib, Version=1.2" with oldValue "1.2" contains a match,
                // so the attribute becomes exactly newValue and the rest of the text is discarded.
                if (!string.IsNullOrWhiteSpace(type.Value) && type.Value.IndexOf(oldValue, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    type.SetValue(newValue);
                    mLogger.LogInformation($"  Updated type reference from -'{oldValue}' to '{newValue}' ");
                    return true;
                }
            }

            // A null attribute, an empty or whitespace value, or no match gives false, and nothing
            // is logged.
            return false;

        }

    }

}
