/*
 * Binds one server entry from @-prefixed keys: name, enabled flag, base URL, proxy, workgroup,
 * robot name, authentication and provider details, and certificate lookup fields. Every value
 * stays a raw string with no default, so an absent key leaves its property null.
 */
using Newtonsoft.Json;

namespace Torrovio.Core.Configuration.Models
{
    public class ServerSettings
    {
        [JsonProperty("@name")]
        public string Name { get; set; }
        
        [JsonProperty("@enabled")]
        public string Enabled { get; set; }
        
        [JsonProperty("@baseURL")]
        public string BaseUrl { get; set; }
        
        [JsonProperty("@proxyAddress")]
        public string ProxyAddress { get; set; }
        
        [JsonProperty("@RPA")]
        public string Rpa { get; set; }
        
        [JsonProperty("@workgroup")]
        public string Workgroup { get; set; }
        
        [JsonProperty("@robotName")]
        public string RobotName { get; set; }
        
        [JsonProperty("@suppressNotificationsForRPA")]
        public string SuppressNotificationsForRpa { get; set; }
        
        [JsonProperty("@authenticationType")]
        public string AuthenticationType { get; set; }
        
        [JsonProperty("@mappingFileLocation")]
        public string MappingFileLocation { get; set; }
        
        [JsonProperty("@providerType")]
        public string ProviderType { get; set; }
        
        [JsonProperty("@technology")]
        public string Technology { get; set; }
        
        [JsonProperty("@certificateName")]
        public string CertificateName { get; set; }
        
        [JsonProperty("@certificateStoreName")]
        public string CertificateStoreName { get; set; }
        
        [JsonProperty("@certificateStoreLocation")]
        public string CertificateStoreLocation { get; set; }
    }
}
