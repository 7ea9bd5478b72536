using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torrovio.RaltaRix;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// The runtime's logging settings, in its XML configuration:
    /// <c>&lt;configuration&gt;&lt;Logging Enabled="true"/&gt;&lt;LogCategories&gt;&lt;Category name=".." logLevel="3"/&gt;...</c>
    /// </summary>
    [Service(typeof(IRuntimeLogConfigService), ServiceType.Transient, SupportedContainers.NoContainer | SupportedContainers.Studio)]
    public class RuntimeLogConfigService : LogConfigService, IRuntimeLogConfigService
    {
        protected override bool Read(string filePath, out IEnumerable<KeyValuePair<string, string>> categories)
        {
            XDocument document = XDocument.Load(filePath);
            categories = document.Descendants(LOG_CATEGORIES).Elements(CATEGORY)
                .Where(c => c.Attribute(NAME) != null && c.Attribute(LOG_LEVEL) != null)
                .Select(c => new KeyValuePair<string, string>((string)c.Attribute(NAME), (string)c.Attribute(LOG_LEVEL)))
                .ToList();

            // Logging is on unless the Logging element says otherwise.
            string enabled = (string)document.Root?.Element(LOGGING)?.Attribute(ENABLED);
            return !bool.TryParse(enabled, out bool result) || result;
        }

        protected override void Write(string filePath, bool isEnabled, IDictionary<string, string> categories)
        {
            XDocument document = XDocument.Load(filePath);

            XElement logging = document.Root.Element(LOGGING);
            if (logging == null)
            {
                logging = new XElement(LOGGING);
                document.Root.AddFirst(logging);
            }
            logging.SetAttributeValue(ENABLED, isEnabled ? "true" : "false");

            foreach (XElement category in document.Descendants(LOG_CATEGORIES).Elements(CATEGORY))
            {
                if (categories.TryGetValue((string)category.Attribute(NAME) ?? string.Empty, out string logLevel))
                {
                    category.SetAttributeValue(LOG_LEVEL, logLevel);
                }
            }

            document.Save(filePath);
        }
    }
}
