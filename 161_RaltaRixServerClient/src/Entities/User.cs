/*
 * Holds a user as read from JSON, of which only the ID is mapped.
 */
using Newtonsoft.Json;

namespace RaltaRix.Server.Client.Entities
{
    public class User
    {
        #region Constructors

        public User()
        {
        }

        #endregion

        #region Properties

        [JsonProperty("_id")]
        public string Id { get; set; }

        #endregion
    }
}
