/*
 * Tags a field (once, not inherited) with installer metadata for a product. The constructor sets a
 * required description and file name. The environment variable name, updater support, text
 * versioning and report type are optional named settings. Each keeps its default (null, false, or
 * the enum's default value) unless the attribute usage names it.
 */
using System;

namespace Torrovio.Core
{
    /// <summary>
    /// Attribute describing metadata about a supported Torrovio product to the installer.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal class ProductInformationAttribute : Attribute
    {
        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductInformationAttribute"/> class with the specified
        /// description and file name.
        /// </summary>
        /// <param name="description">The product's description.</param>
        /// <param name="fileName">The product's file name.</param>
        public ProductInformationAttribute(string description, string fileName)
        {
            // Null and empty both throw ArgumentNullException, so every marked field has a
            // non-empty description.
            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentNullException("description");
            }

            // This is checked after the description, so when both values are missing the exception
            // names "description".
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            Description = description;
            FileName = fileName;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the product's description.
        /// </summary>
        public string Description { get;
            // Only the constructor sets this, so it cannot change after the attribute is built.
            private set;
        }

        /// <summary>
        /// Gets the product's file name to use when referring to it in the installer.
        /// </summary>
        public string FileName { get;
            private set;
        }
        /// <summary>
        /// Gets or sets the product's environment variable name
        /// </summary>
        public string EnvironmentVariable { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the product has an updater package available
        /// </summary>
        public Boolean UpdaterCompatible { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the product is text versioned (versions are not numeric)
        /// </summary>
        public Boolean IsTextVersion { get; set; }
        /// <summary>
        /// Gets or sets the product's report type
        /// </summary>
        public ProductReportType ReportType { get; set; } 
        #endregion
    }
}
