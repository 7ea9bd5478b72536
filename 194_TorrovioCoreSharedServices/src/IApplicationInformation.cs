using System;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// The running product: its name, its version and the folder it runs from.
    /// </summary>
    public interface IApplicationInformation
    {
        string ProductName { get; }

        Version ProductVersion { get; }

        string ApplicationPath { get; }
    }
}
