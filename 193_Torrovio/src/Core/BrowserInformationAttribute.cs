/*
 * Marks a field (at most once, not inherited) with a browser's friendly name and the name of a
 * file that carries version information and identifies the browser. Both values are set only by
 * the constructor. Any code that reads the attribute through reflection therefore always gets a
 * non-empty pair for each marked field.
 */
using System;

namespace Torrovio.Core
{
    /// <summary>
    /// The attribute is used to represent different browsers hat are identifiable using a particular known file 
    /// embedded with version information(e.g IExplore.EXE). To support a browser, an apartment must have a structure
    /// of subfolders corresponding to MSI deployments, with one such file present in each directory.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal class BrowserInformationAttribute : System.Attribute
    {
        /// <summary>
        /// Constructs an instance of BrowserInformationAttribute that describes a single browser.
        /// </summary>
        /// <param name="description">What exactly the browser is called. This must be a friendly name a user could
        /// see in a browser selection menu.</param>
        /// <param name="fileName">A filename that all two (or more) versions of this browsers are guaranteed to have.
        /// It should be able to differentiate between newer and older versions of this browser.</param>
        public BrowserInformationAttribute(string description, string fileName)
        {
            // An empty string is rejected the same way as null, with ArgumentNullException, so
            // Description is never empty.
            if (string.IsNullOrEmpty(description))
                throw new System.ArgumentNullException("description");

            // Same rule as the description: null or "" throws before any property is assigned.
            if (string.IsNullOrEmpty(fileName))
                throw new System.ArgumentNullException("fileName");

            Description = description;
            FileName = fileName;
        }

        /// <summary>
        /// Gets a friendly name that a user would see in a browser selection menu.
        /// </summary>
        public string Description { get;
            // The private setter means only the constructor writes the value, so it stays fixed
            // once the attribute exists.
            private set;
        }

        /// <summary>
        /// Gets a filename that all versions of this browser are guaranteed to have.
        /// </summary>
        public string FileName { get;
            private set;
        }
    }
}
