/*
 * Tallies how often each attribute value occurs across a set of ghosts, and groups ghosts by the
 * value of one attribute. AttributeCounts maps an attribute name to a ValueCounts, which maps a
 * value to its number of occurrences. CalculateAttributeCounts builds this in one pass over every
 * ghost's attribute dictionary, then drops attributes that were counted fewer times than there are
 * ghosts. GetAttributeBuckets is independent of it and returns lists of ghosts keyed by attribute
 * value.
 */
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class ValueCounts : Dictionary<string, int> { }

    public class AttributeCounts : Dictionary<string, ValueCounts>
    {
        /// <summary>Calculates the number of occurrences of each value for each attribute in the specified list of
        /// ghosts.</summary>
        /// <remarks>Any attribute which did not occur in every ghosts was removed from attribute list.</remarks>
        public static AttributeCounts CalculateAttributeCounts(IList<Ghost> ghosts)
        {
            IFrameworkServices frameworkServices = Ghost.RootGhost.Children[0].FrameworkServices;

            AttributeCounts attributeCounts = new AttributeCounts();
            // An empty list returns an empty result before any attribute is read.
            if (ghosts.Count == 0)
            {
                return attributeCounts;
            }

            // Counts, per attribute name, how many entries were seen across all ghosts. After the
            // loop it is compared with ghosts.Count to find attributes that some ghost lacks.
            Dictionary<string, int> attribuesCounterInGhost = new Dictionary<string, int>();

            foreach (Ghost ghost in ghosts)
            {
                foreach (KeyValuePair<string, TypeAttribute> KVP in ghost.Attributes.AttributeCollectionDictionary)
                {
                    string attribute = KVP.Key;
                    TypeAttribute typeAttribute = KVP.Value;
                    string attributeValue = typeAttribute.Value;
                    // The hashed form is tried as a second key below, so a value already stored
                    // under its hash is counted there rather than added as a new raw key.
                    string attributeHash = Cryptography.XrayHash.Hash(attributeValue);

                    if (!attributeCounts.ContainsKey(attribute))
                    {
                        // Add new attribute
                        ValueCounts valueCounts = new ValueCounts();
                        attributeCounts.Add(attribute, valueCounts);
                    }

                    // Update atributeCounts
                    if (attributeCounts[attribute].ContainsKey(attributeValue))
                    {
                        attributeCounts[attribute][attributeValue]++;
                    }
                    else if (attributeCounts[attribute].ContainsKey(attributeHash))
                    {
                        attributeCounts[attribute][attributeHash]++;
                    }
                    else
                    {
                        attributeCounts[attribute].Add(attributeValue, 1);
                    }

                    // Update attribute counter in ghost
                    if (!attribuesCounterInGhost.ContainsKey(attribute))
                    {
                        attribuesCounterInGhost.Add(attribute, 1);
                    }
                    else
                    {
                        attribuesCounterInGhost[attribute]++;
                    }
                }
            }

            List<string> removeList = new List<string>();
            foreach (KeyValuePair<string, int> KVP in attribuesCounterInGhost)
            {
                // Atribute is missing in a ghost
                if (KVP.Value < ghosts.Count)
                {
                    removeList.Add(KVP.Key);
                }
            }

            // Remove attributes
            foreach (string attribute in removeList)
            {
                attributeCounts.Remove(attribute);
            }

            return attributeCounts;
        }
    }

    public class AttributeBuckets : Dictionary<string, List<Ghost>>
    {
        /// <summary>Divides the given list of ghosts into separate buckets based on the specified atribute value for each
        /// ghost.</summary>
        public static AttributeBuckets GetAttributeBuckets(IList<Ghost> ghosts, string attributeName)
        {
            AttributeBuckets buckets = new AttributeBuckets();
            foreach (Ghost ghost in ghosts)
            {
                string attributeValue = null;
                // Ghosts for which GetAttributeValue returns false go into no bucket. Each
                // distinct value gets one list, and ghosts keep their input order within it.
                if (ghost.GetAttributeValue(attributeName, out attributeValue))
                {
                    if (!buckets.ContainsKey(attributeValue))
                    {
                        buckets.Add(attributeValue, new List<Ghost>());
                    }
                    buckets[attributeValue].Add(ghost);
                }
            }
            return buckets;
        }
    }
}
