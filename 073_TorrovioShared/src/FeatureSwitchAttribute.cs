/*
 * Records at most one configuration file name per assembly. A null or empty name throws
 * ArgumentNullException when the attribute is constructed, which happens when it is read through
 * reflection.
 */
using System;

namespace Torrovio.Shared
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class FeatureSwitchAttribute : Attribute
    {
        public FeatureSwitchAttribute(string configFileName)
        {
            if (string.IsNullOrEmpty(configFileName))
            {
                throw new ArgumentNullException("configFileName");
            }

            ConfigFileName = configFileName;
        }

        public string ConfigFileName { get; }
    }
}
