/*
 * Holds fixed text labels for toolbox groupings: user components and controls, static members, the
 * installation folder, and public and system assemblies.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// The class holds only constants, so this attribute keeps it out of code coverage results.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ToolboxConsts
    {
        public const string USER_COMPONENTS = "User components";
        public const string USER_CONTROLS = "User controls";
        public const string STATIC_MEMBERS = "Static members";
        public const string INSTALL_FOLDER = "Installation folder";
        public const string PUBLIC_ASSEMBLIES = "Public assemblies";
        public const string SYSTEM_ASSEMBLIES = "System assemblies";
    }
}
