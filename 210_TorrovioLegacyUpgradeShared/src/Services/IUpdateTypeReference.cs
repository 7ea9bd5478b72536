/*
 * Contract for rewriting one type attribute from an old type string to a new one; the bool result
 * tells whether the attribute was changed.
 */
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IUpdateTypeReference
    {
        /// <summary>
        /// Performs string same-ness check on the attribute value.  Returns source if no modification was performed, true if modification was performed, exception otherwise
        /// </summary>
        /// <param name="type">Type attribute to replace</param>
        /// <param name="oldValue">Old type string</param>
        /// <param name="newValue">New type string</param>
        bool ReplaceTypeValue(XAttribute type, string oldValue, string newValue);
    }
}
