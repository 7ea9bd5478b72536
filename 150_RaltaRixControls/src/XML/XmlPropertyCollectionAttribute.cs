using System;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls.XML {
    /// <summary>
    /// Attributes an XmlPropertyCollection to expose it's PropertyName as a string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class XmlPropertyCollectionAttribute : Attribute {

        /// <summary>
        /// The name is stored exactly as passed, with no null check, so PropertyName can be null.
        /// AttributeUsage leaves AllowMultiple false, so each field carries at most one.
        /// </summary>
        string mPropertyName;

        /// <summary>
        /// Initializes a new instance of the XmlPropertyCollectionAttribute class.
        /// </summary>
        /// <param name="propertyName"></param>
        public XmlPropertyCollectionAttribute(string propertyName) {
            mPropertyName = propertyName;
        }

        /// <summary>
        /// Gets the property name.
        /// </summary>
        public string PropertyName {
            get { return mPropertyName; }
        }

    }
}
