/*
 * Converts member names between a spaced form and an underscored form by swapping single
 * characters, and compares names so that either form matches.
 */
using System;

namespace Torrovio.RASL.Design {
    public static class RaslMemberNameEncoder {
        public static string Encode(string name) {
            if (name == null) {
                return null;
            }

            return name.Replace(' ', '_');
        }

        public static string Decode(string name) {
            if (name == null) {
                return null;
            }

            // Every underscore becomes a space, including underscores that were in the name before
            // encoding, so "a_b" decodes to "a b".
            return name.Replace('_', ' ');
        }

        /// <summary>
        /// Compares case-insensitively, first as given and then after decoding; e.g. "first_name"
        /// matches "First Name". A null on either side gives false.
        /// </summary>
        public static bool EqualsDecoded(string encodedName, string candidateName) {
            if (encodedName == null || candidateName == null) {
                return false;
            }

            if (candidateName.Equals(encodedName, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            return candidateName.Equals(Decode(encodedName), StringComparison.OrdinalIgnoreCase);
        }
    }
}
