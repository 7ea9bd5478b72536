/*
 * Carries interrogation properties for a single element, parsed by the base cache from the JSON
 * the interrogation service sends. The constants name the keys to look up with GetValueForKey,
 * such as bounds or the container flag, and no argument yields an empty cache.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Element interrogation data.
    /// </summary>
    public class ElementInterrogationProperties : InterrogationPropertiesCache
    {
        //the json property names sent by the interrogation web service
        public const string KEY_TORROVIO_ID = "pegaid";
        public const string KEY_GENERATE = "generate";
        public const string KEY_IS_CONTAINER = "is_container";
        public const string KEY_BOUNDS = "bounds";
        public const string KEY_ID = "id";
        public const string KEY_NAME = "name";
        public const string KEY_TAG_NAME = "tagname";

        public ElementInterrogationProperties(string jsonDictionary = "")
            : base(jsonDictionary)
        {
        }
    }
}
