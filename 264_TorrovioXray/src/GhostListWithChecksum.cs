/*
 * Serializable bundle of a ghost list with adapter checksums, a format version and the hashing
 * algorithm. DefaultValue declares PMD as the default to serializers without setting the property.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Torrovio.Xray.Cryptography;

namespace Torrovio.Xray
{
    public class GhostListWithChecksum
    {
        public List<Ghost> Database { get; set; }
        public Dictionary<string, string> AdapterChecksums { get; set; }
        public uint Version { get; set; }

        [DefaultValue(XrayHashingAlgorithm.PMD)]
        public XrayHashingAlgorithm HashingAlgorithm { get; set; }
    }
}
