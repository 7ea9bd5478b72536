/*
 * Orders transformation resource names by the version number that follows a fixed prefix in the
 * file name. Any failure to extract or parse a version makes the result -1.
 */
using System;
using System.Collections;
using System.IO;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    /// <summary>
    /// Compares the transformation resources by version.
    /// </summary>
    public class TransformationResourceComparer : IComparer
    {
        /// <summary>Compares the software versions of two resource names .</summary>
        /// <param name="x">A resource name.</param>
        /// <param name="y">A resource name.</param>
        /// <returns>Result of comparison of two version objects.</returns>
        public int Compare(object x, object y)
        {
            try
            {
                // Cast object into string type
                var s1 = Path.GetFileNameWithoutExtension((string)x);
                var s2 = Path.GetFileNameWithoutExtension((string)y);
                // Drops the prefix from the extension-less name, so a name made of the prefix
                // followed by "3.2.1" yields "3.2.1". A null name stays null through the
                // null-conditional.
                var v1 = s1?.Substring(DesignCompXmlConsts.TRANSFORMATION_PREFIX.Length, s1.Length - DesignCompXmlConsts.TRANSFORMATION_PREFIX.Length);
                var v2 = s2?.Substring(DesignCompXmlConsts.TRANSFORMATION_PREFIX.Length, s2.Length - DesignCompXmlConsts.TRANSFORMATION_PREFIX.Length);

                // Both versions must parse, so "3.2.1" against "3.10" compares numerically and
                // gives a negative result, unlike string order.
                if (Version.TryParse(v1, out var version1) && Version.TryParse(v2, out var version2))
                {
                    return version1.CompareTo(version2);
                }

                // A name whose remainder does not parse as a Version, including a null one, gives
                // -1 in either argument position.
                return -1;
            }
            catch
            {
                // Exceptions also map to -1, such as InvalidCastException for non-string arguments
                // or ArgumentOutOfRangeException from Substring when a name is shorter than the
                // prefix.
                return -1;
            }
        }
    }
}
