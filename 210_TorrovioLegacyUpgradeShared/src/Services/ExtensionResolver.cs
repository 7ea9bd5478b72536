/*
 * Maps a legacy component's full type name to the file extension its upgraded item gets, and
 * reports whether that item is stored as a folder instead of a single file. Names ending in
 * "Adapter" are decided first; everything else goes through a fixed list of exact names.
 */
using Torrovio.RaltaRix;
using System;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IExtensionResolver), (Torrovio.RaltaRix.ServiceType.Singleton))]
    public class ExtensionResolver : IExtensionResolver
    {
        public bool TryGetExtension(string typeName, out string extension, out bool treatAsFolder)
        {
            // An empty name is rejected with the same exception as null.
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            // Case-sensitive suffix test. Every adapter type, for example
            // DesignCompXmlConsts.WINDOW_ADAPTER, returns here with treatAsFolder true. Only names
            // that start with the text-adapter prefix get the text application extension.
            if (typeName.EndsWith("Adapter"))
            {
                extension = typeName.StartsWith("RaltaRix.Adapters.Text") ? UpgradeConsts.TORROVIO_TEXT_APPLICATION_EXTENSION : UpgradeConsts.TORROVIO_APPLICATION_EXTENSION;
                treatAsFolder = true;
                return true;
            }

            // Every exact-name case and the default share this false value, so both out parameters
            // are assigned on all paths.
            treatAsFolder = false;

            switch (typeName)
            {
                case "RaltaRix.Automation.PublicAutomation.PublicAutomator":
                case "RaltaRix.Automation.Automator":
                    extension = UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION;
                    return true;
                case "RaltaRix.Design.DesignForm":
                    extension = UpgradeConsts.TORROVIO_WINFORM_EXTENSION;
                    return true;
                case "RaltaRix.Automation.GlobalContainer":
                    extension = UpgradeConsts.TORROVIO_GLOBALS_EXTENSION;
                    return true;
                case "Torrovio.Citrix.CitrixContext":
                    extension = UpgradeConsts.TORROVIO_CITRIX_EXTENSION;
                    return true;
                case "RaltaRix.Design.ProjectConfiguration":
                    extension = UpgradeConsts.TORROVIO_OVERRIDES_EXTENSION;
                    return true;
                case "RaltaRix.Design.DesignAppBar":
                    extension = UpgradeConsts.APPLICATION_BAR_FILE_EXTENSION;
                    return true;
                case "RaltaRix.Recording.RecordingContainer":
                case "RaltaRix.ServiceEnablement.Service":
                    extension = UpgradeConsts.LEGACY_EXTENSION;
                    return true;
                default:
                    // Unknown names leave extension null, so callers must check the return value
                    // before using it.
                    extension = null;
                    return false;
            }
        }
    }
}
