/*
 * Holds default values as string pairs and round-trips them through XML: each key becomes a child
 * element whose defaultValue attribute holds the value, and Deserialize reads those children back.
 * Keys must therefore be valid XML element names, and because StringDictionary stores keys in
 * lowercase, they come back lowercased.
 */
using System;
using System.Xml;
using System.Xml.XPath;

using Microsoft.CSharp;
using Microsoft.VisualBasic;

using RaltaRix.Automation.Design;
using RaltaRix.Automation.Services;
using RaltaRix.Collections;
using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Reflection.SystemMembers;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Provides collection capability for classes that accept default values.
    /// </summary>
    public class DefaultValueCollection : System.Collections.Specialized.StringDictionary, ICustomSerialization
    {
        /// <summary>
        /// Serializes the current object.
        /// </summary>
        /// <param name="document">An <see cref="XmlDocument"/> to be used for serializing objects of "child" types, if any.</param>
        /// <param name="name">The name of the <see cref="XmlElement"/> that will be created on behalf of the current object.</param>
        /// <param name="serviceProvider">A provider of otherwise inaccessible services that may be needed during serialization.</param>
        /// <returns>An <see cref="XmlElement"/> containing the serialized representation of the current object.</returns>
        /// <remarks>This method returns null if this collection contains no items.</remarks>
        public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            // An empty collection yields null, so no element is written at all.
            if (Count == 0)
            {
                return null;
            }

            var defaultValues = document.CreateElement(name);
            // Element names come out lowercase whatever case was used when adding, since
            // StringDictionary lowercases its keys.
            foreach (string defaultValueKey in Keys)
            {
                var defaultValue = document.CreateElement(defaultValueKey);
                defaultValues.AppendChild(defaultValue);

                var propDefaultValue = document.CreateAttribute("defaultValue");
                propDefaultValue.Value = this[defaultValueKey];
                defaultValue.Attributes.Append(propDefaultValue);
            }

            return defaultValues;
        }

        /// <summary>
        /// Initializes the range of values for the current object using the provided navigator.
        /// </summary>
        /// <param name="navigator">An <see cref="XPathNavigator"/> that is focused on some XML data.</param>
        /// <param name="serviceProvider">A provider of otherwise inaccessible services that may be needed during deserialization.</param>
        public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            // Clears existing entries first and works on a clone, so the caller's navigator does
            // not move; the loop body runs at least once, so the navigator is expected to have at
            // least one child.
            Clear();
            var defaultValueNavigator = navigator.Clone();
            defaultValueNavigator.MoveToFirstChild();

            do
            {
                string defaultValue = SerializationHelper.GetAttributeValue(defaultValueNavigator, "defaultValue", null);
                // StringDictionary.Add throws ArgumentException on a repeated element name,
                // compared case-insensitively; a missing attribute is stored as null.
                Add(defaultValueNavigator.Name, defaultValue);
            }
            while (defaultValueNavigator.MoveToNext());
        }
    }
}
