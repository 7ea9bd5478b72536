using System;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    [Service(typeof(IGuidService), ServiceType.Bean)]
    public class GuidService : IGuidService
    {
        /// <summary>
        /// How a new Guid is written, by the format letters of Guid.ToString:
        /// N 32 digits, D digits in hyphenated groups, B the same in braces, P in parentheses,
        /// X hexadecimal values in braces.
        /// </summary>
        public enum GuidFormat { N, D, B, P, X }

        /// <summary>
        /// Whether both strings name the same Guid, whatever format or case each is written in.
        /// </summary>
        public bool GuidEquals(string value1, string value2) => Guid.Parse(value1) == Guid.Parse(value2);

        public string NewGuid() => NewGuid(GuidFormat.D);

        public string NewGuid(GuidFormat format) => Guid.NewGuid().ToString(format.ToString());

        public bool TryParse(string input, out Guid result) => Guid.TryParse(input, out result);
    }
}
