/*
 * Keeps a flat JSON object of interrogation properties as name-to-token pairs and converts a value
 * to the requested type only when it is asked for. The constructor parses the whole JSON once.
 * GetValueForKey then looks up one name and converts its token with Newtonsoft's ToObject, and
 * Clear empties the map so that every later lookup reports not found. The concurrent dictionary
 * lets lookups and Clear run from several threads.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class InterrogationPropertiesCache
    {
        private const string CLASS_NAME = "InterrogationPropertiesCache";

        //The property values are stored as json
        private ConcurrentDictionary<String, JToken> mPropertyNameToTokenMap = new ConcurrentDictionary<string, JToken>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InterrogationPropertiesCache"/> class.
        /// Stores the Values of all the properties provided in the jsonDictionary.
        /// The properties are json tokens. The values are retrieved as assigned to the appropriate types by <code>GetValueForKey()</code>.
        /// </summary>
        /// <param name="jsonDictionary">The json dictionary.</param>
        /// <exception cref="T:Newtonsoft.Json.JsonException">An error occurred trying to deserialize jsonDictionary.</exception>
        public InterrogationPropertiesCache(string jsonDictionary)
        {
            const string METHOD_NAME = CLASS_NAME + ".InterrogationPropertiesCache";

            try
            {
                // Null, empty or whitespace input gives an empty map rather than a parse error.
                // Otherwise the text must be a JSON object, whose top-level names become keys with
                // their values kept unconverted.
                if (string.IsNullOrWhiteSpace(jsonDictionary))
                {
                    mPropertyNameToTokenMap = new ConcurrentDictionary<string, JToken>();
                }
                else
                {
                    mPropertyNameToTokenMap = JsonConvert.DeserializeObject<ConcurrentDictionary<String, JToken>>(jsonDictionary);
                }
            }
            catch (JsonException e)
            {
                // JSON errors are traced with the offending text and rethrown, so no instance is
                // built from bad input; other exception types propagate untraced.
                Diagnostic.TraceError(TraceCategory.WEB, $"{METHOD_NAME}: {e.GetType()} attempting to deserialize {jsonDictionary}.");
                throw;
            }
        }

        /// <summary>
        /// Gets the value from the properties cache.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">Value of the property.</param>
        /// <typeparam name="T">The type of the return value of the json property.</typeparam>
        /// <exception cref="T:System.ArgumentNullException">The parameter 'propertyName' may not be a null reference.</exception>
        /// <returns>True if the property was found in the cache with a value that could be converted.</returns>
        public bool GetValueForKey<T>(string propertyName, out T propertyValue, bool skipWarnings)
        {
            const string METHOD_NAME = CLASS_NAME + ".GetValueForKey";
            bool found = false;
            propertyValue = default(T);

            // An empty name is rejected in the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName), "The property name cannot be null.");
            }

            JToken propertyValueToken = null;
            // A missing name leaves the default value and returns false, tracing a warning unless
            // skipWarnings is set. A stored null token also returns false, but without any trace.
            if (!mPropertyNameToTokenMap.TryGetValue(propertyName, out propertyValueToken))
            {
                if (!skipWarnings)
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, $"{METHOD_NAME}: The property '{propertyName}' was not found in the interrogation properties cache.");
                }
            }
            else if (propertyValueToken != null)
            {
                try
                {
                    // A token that cannot convert to T is traced and rethrown rather than reported
                    // as false, so false only ever means absent or null. Example: a stored true
                    // read as bool sets propertyValue to true and returns true, while reading it
                    // as a type it cannot convert to throws.
                    propertyValue = ((JToken)propertyValueToken).ToObject<T>();
                    found = true;
                }
                catch (Exception)
                {
                    Diagnostic.TraceError(TraceCategory.WEB, $"{METHOD_NAME}: Failed to create an instance of property '{propertyName}' of type '{typeof(T).Name}'.");
                    throw;
                }
            }

            return found;
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void Clear()
        {
            // After clearing, every lookup returns false until a new instance is built, since
            // nothing refills the map.
            mPropertyNameToTokenMap.Clear();
        }
    }
}
