using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// The studio's logging settings, in its JSON configuration:
    /// <c>{ "Logging": { "Enabled": true }, "LogCategories": { "Category": [ { "name": "..", "logLevel": "3" } ] } }</c>
    /// </summary>
    [Service(typeof(IStudioLogConfigService), ServiceType.Transient, SupportedContainers.Studio)]
    public class StudioLogConfigService : LogConfigService, IStudioLogConfigService
    {
        protected override bool Read(string filePath, out IEnumerable<KeyValuePair<string, string>> categories)
        {
            JObject document = JObject.Parse(File.ReadAllText(filePath));
            categories = GetCategories(document)
                .Where(c => c[NAME] != null && c[LOG_LEVEL] != null)
                .Select(c => new KeyValuePair<string, string>((string)c[NAME], (string)c[LOG_LEVEL]))
                .ToList();

            // Logging is on unless the Logging section says otherwise.
            JToken enabled = document[LOGGING]?[ENABLED];
            return enabled == null || enabled.Type != JTokenType.Boolean || (bool)enabled;
        }

        protected override void Write(string filePath, bool isEnabled, IDictionary<string, string> categories)
        {
            JObject document = JObject.Parse(File.ReadAllText(filePath));

            if (!(document[LOGGING] is JObject logging))
            {
                logging = new JObject();
                document[LOGGING] = logging;
            }
            logging[ENABLED] = isEnabled;

            foreach (JObject category in GetCategories(document))
            {
                if (categories.TryGetValue((string)category[NAME] ?? string.Empty, out string logLevel))
                {
                    category[LOG_LEVEL] = logLevel;
                }
            }

            File.WriteAllText(filePath, document.ToString(Formatting.Indented));
        }

        private static IEnumerable<JObject> GetCategories(JObject document)
        {
            JToken category = document[LOG_CATEGORIES]?[CATEGORY];
            if (category is JArray array)
            {
                return array.OfType<JObject>();
            }
            return category is JObject single ? new[] { single } : Enumerable.Empty<JObject>();
        }
    }
}
