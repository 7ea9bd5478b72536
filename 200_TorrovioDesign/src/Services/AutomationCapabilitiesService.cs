using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design;
using Torrovio.Shared;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Tells which format an automation is kept in. Every automation has its designer file (XML), the format new
    /// automations are made in and the one the designer serializer falls back to; an automation is in RASL when its
    /// RASL file (its path with the RASL extension, which the automation designer monitor writes on save and moves
    /// and removes with the automation) stands beside it.
    /// </summary>
    [Service(typeof(IAutomationCapabilitiesService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class AutomationCapabilitiesService : IAutomationCapabilitiesService
    {
        private readonly IFileService mFileService;

        public AutomationCapabilitiesService(IFileService fileService)
        {
            mFileService = fileService;
        }

        public AutomationFormat GetAutomationFormat() => AutomationFormat.Xml;

        public bool IsXmlAutomationFormat() => GetAutomationFormat() == AutomationFormat.Xml;

        public bool IsXmlAutomationFormat(string path) => !IsRaslAutomationFormat(path);

        public bool IsRaslAutomationFormat() => GetAutomationFormat() == AutomationFormat.Rasl;

        public bool IsRaslAutomationFormat(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            return mFileService.FileExists(Path.ChangeExtension(path, RASLConsts.LANGUAGE_EXTENSION));
        }
    }
}
