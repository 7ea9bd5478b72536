/*
 * Records on a class the configuration file name, the ConfigurationLocation it lives in and a
 * ConfigurationBehavior. The one- and two-argument constructors chain down to the three-argument
 * one, filling in Default and then CopyIfNewer. Because of that chain, its check on the file name
 * covers every way the attribute is built.
 */
using System;

namespace Torrovio.Shared
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ConfigurationAttribute : Attribute
    {
        public ConfigurationAttribute(string fileName)
        : this(fileName, ConfigurationLocation.Default)
        {
        }

        public ConfigurationAttribute(string fileName, ConfigurationLocation configurationLocation)
        : this(fileName, configurationLocation, ConfigurationBehavior.CopyIfNewer)
        {
        }

        /// <summary>
        /// It defaults to true and has a public setter, so it can be given as a named argument
        /// wherever the attribute is applied.
        /// </summary>
        public bool MustExist { get; set; } = true;

        public ConfigurationAttribute(string fileName, ConfigurationLocation configurationLocation, ConfigurationBehavior configurationBehavior)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                // Null and empty names are both rejected here.
                throw new ArgumentNullException("fileName");
            }

            FileName = fileName;
            ConfigurationLocation = configurationLocation;
            ConfigurationBehavior = configurationBehavior;
        }

        public string FileName { get; }
        public ConfigurationLocation ConfigurationLocation { get; }
        public ConfigurationBehavior ConfigurationBehavior { get; }
    }
}
