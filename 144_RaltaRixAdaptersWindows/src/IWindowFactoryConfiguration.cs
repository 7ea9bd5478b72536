/*
 * Component holding the type and assembly names plus the module name and version range that
 * configure a window factory.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowFactoryConfiguration : IComponent
    {
        string Type { get; set; }
        string Assembly { get; set; }
        string ModuleName { get; set; }
        Version MinimumVersion { get; set; }
        Version MaximumVersion { get; set; }
    }
}
