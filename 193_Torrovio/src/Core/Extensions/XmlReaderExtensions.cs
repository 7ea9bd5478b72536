/*
 * Forward-only scans that advance an XmlReader to an element start, picked by a predicate, by name
 * or simply the next one. Each returns true with the reader positioned on that element, or false
 * once input is exhausted. The current node is never tested, because Read runs before each check.
 */
namespace Torrovio.Core.Extensions
{
    using System;
    using System.Xml;

    public static class XmlReaderExtensions
    {
        public static bool ReadToElement(this XmlReader reader, Func<XmlReader, bool> matchFunc)
        {
            if (matchFunc == null)
            {
                throw new ArgumentNullException(nameof(matchFunc));
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && matchFunc(reader))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// reader.Name is the qualified name, including any prefix, and is compared
        /// case-sensitively.
        /// </summary>
        public static bool ReadToElement(this XmlReader reader, string elementName)
        {
            if (String.IsNullOrWhiteSpace(elementName))
            {
                throw new ArgumentNullException(nameof(elementName));
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == elementName)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ReadToNextElement(this XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    return true;
                }
            }

            return false;
        }
    }

}
