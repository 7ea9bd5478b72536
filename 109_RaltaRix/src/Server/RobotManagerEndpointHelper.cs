/*
 * In-memory lookup of the endpoint paths a RobotManager server advertises, kept per server URL.
 * UpdateCache parses the server's endpoint collection JSON and replaces that server's whole entry.
 * GetEndpoint then resolves a logical name from EndpointNames to its path, either throwing or
 * returning null when the server or the name is missing. ClearCache and ClearAllCache drop
 * entries, so the next UpdateCache starts fresh.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.Server;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;


namespace RaltaRix.Server
{
    public static class RobotManagerEndpointHelper
    {
        /// <summary>
        /// One endpoint entry. Name comes from the JSON key field and is the lookup key, while
        /// Endpoint holds the path returned to callers.
        /// </summary>
        private class EndpointCache
        {
            [JsonProperty("end_point")]
            public string Endpoint { get; set; }
            [JsonProperty("key")]
            public string Name { get; set; }
            /// <summary>
            /// Has no attribute, so Newtonsoft.Json matches the JSON property by its own name,
            /// ignoring case.
            /// </summary>
            public string HttpMethod { get; set; }
        }

        /// <summary>
        /// Root of the endpoint collection JSON; this class only uses Endpoints, which is read from
        /// RM_endpoints.
        /// </summary>
        private class EndpointCollection
        {
            public string PlatformVersion { get; set; }
            public string RobotManagerVersion { get; set; }
            [JsonProperty("RM_endpoints")]
            public List<EndpointCache> Endpoints { get; set; }
        }

        private class ServerEndpoints
        {
            /// <summary>
            /// Names are compared ordinally, so case must match exactly: 'taskmodel_GET' and
            /// 'taskModel_GET' are different entries.
            /// </summary>
            public Dictionary<string, EndpointCache> EndpointByName { get; } = new Dictionary<string, EndpointCache>(StringComparer.Ordinal);
        }

        private static readonly Dictionary<string, ServerEndpoints> mEndpointsByServer = new Dictionary<string, ServerEndpoints>(StringComparer.OrdinalIgnoreCase);
        public static bool EndpointsEnabled { get; set; } = true;

        /// <summary>
        /// Logical names looked up in the cache; the _GET and _POST suffixes separate entries that
        /// share a resource.
        /// </summary>
        public static class EndpointNames
        {
            public const string REGISTER = "register";
            public const string HEARTBEAT = "heartbeat";
            public const string SIGNOFF = "signoff";
            public const string PROFILE = "profile";
            public const string COMMAND_STATUS = "commandStatus";
            public const string PACKAGE_ASSIGNMENTS = "packageAssignments";
            public const string PACKAGE_BINARY_GET = "packageBinary_GET";
            public const string PACKAGE_CONFIG_BINARY_GET = "packageConfigBinary_GET";
            public const string PACKAGE_SECURITY = "packageSecurity";
            public const string WORK_ASSIGNMENTS_GET = "workAssignments_GET";
            public const string WORK_ASSIGNMENTS_POST = "workAssignments_POST";
            public const string DATA = "data";
            public const string CASES = "cases";
            public const string PACKAGE = "package";
            public const string PACKAGE_GET = "package_GET";
            public const string PACKAGE_METADATA_POST = "package_POST";
            public const string PACKAGE_BINARY_POST = "packageBinary_POST";
            public const string RUNTIME_CONFIGS = "runtimeConfigs";
            public const string INGEST = "ingest";
            public const string GENERATIVE_AI = "generativeAI";
            public const string BUDDY_AI = "buddyQuestion";
            public const string TASK_MODEL_BINARY_POST = "taskModelBinary_POST";
            public const string TASK_MODEL_POST = "taskmodel_POST";
            public const string TASK_MODEL_BINARY_GET = "taskmodel_GET";
            public const string TASK_MODEL_LIST_GET = "taskModelList_GET";
            public const string TASK_MODEL_ANALYSIS_GET = "taskModel_GET";
            public const string PROMPT_VERSIONS_GET = "prompts_versions_GET";
        }

        /// <summary>
        /// Both arguments must be non-blank. An entry with a repeated name overwrites the earlier
        /// one, so the last one in the JSON wins.
        /// </summary>
        public static void UpdateCache(string serverUrl, string endpointsCollectionJson)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new ArgumentNullException(nameof(serverUrl));
            }
            if (string.IsNullOrWhiteSpace(endpointsCollectionJson))
            {
                throw new ArgumentNullException(nameof(endpointsCollectionJson));
            }

            var endpointsByName = new ServerEndpoints();

            // Deserialize
            var endpointCollection = JsonConvert.DeserializeObject<EndpointCollection>(endpointsCollectionJson);
            foreach (var endpoint in endpointCollection.Endpoints)
            {
                endpointsByName.EndpointByName[endpoint.Name] = endpoint;
            }

            // The new dictionary replaces any previous entry for the URL, so endpoints absent from
            // the new JSON are no longer found.
            mEndpointsByServer[serverUrl] = endpointsByName;
        }

        public static void ClearCache(string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new ArgumentNullException(nameof(serverUrl));
            }

            // Removing a URL that has no entry does nothing.
            mEndpointsByServer.Remove(serverUrl);
        }

        public static void ClearAllCache()
        {
            mEndpointsByServer.Clear();
        }

        /// <summary>
        /// With throwIfNotFound false, a missing server cache and a missing name both give null, so
        /// callers cannot tell the two apart. With true, each case raises an ApplicationException
        /// naming what was missing.
        /// </summary>
        public static string GetEndpoint(string serverUrl, string name, bool throwIfNotFound = true)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new ArgumentNullException(nameof(serverUrl));
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (!mEndpointsByServer.ContainsKey(serverUrl))
            {
                if (throwIfNotFound)
                {
                    throw new ApplicationException($"Server '{serverUrl}' has no endpoint cache.");
                }
                return null;
            }

            if (!mEndpointsByServer[serverUrl].EndpointByName.ContainsKey(name))
            {
                if (throwIfNotFound)
                {
                    throw new ApplicationException($"Endpoint '{name}' not found for server '{serverUrl}'.");
                }
                return null;
            }

            // Returns the path as given in the JSON; it is null if the entry had no end_point.
            return mEndpointsByServer[serverUrl].EndpointByName[name].Endpoint;
        }

        public static bool HasCache(string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
                throw new ArgumentNullException(nameof(serverUrl));

            // Lets callers check for a cache before calling GetEndpoint with throwIfNotFound set
            // to true.
            return mEndpointsByServer.ContainsKey(serverUrl);
        }
    }
}
