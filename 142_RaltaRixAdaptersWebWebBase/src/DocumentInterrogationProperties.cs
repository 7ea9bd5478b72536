/*
 * Holds interrogation properties reported for a whole document, reusing the base cache's JSON
 * parsing and lookup. The constants are the JSON keys a caller passes to GetValueForKey, and an
 * empty or omitted argument gives an empty cache.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class DocumentInterrogationProperties : InterrogationPropertiesCache
    {
        //the json property names sent by the interrogation web service
        public const string KEY_TORROVIO_ID = "pegaid";
        public const string KEY_URL = "url";
        public const string KEY_HOST = "host";
        public const string KEY_URLPATH = "urlpath";
        public const string KEY_TITLE = "title";
        public const string KEY_DOMAIN = "domain";

        public DocumentInterrogationProperties(string jsonDictionary = "")
            : base(jsonDictionary)
        {
        }
    }
}
