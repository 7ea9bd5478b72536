/*
 * Json.NET converter that stores a single Ghost as just its TorrovioId. Reading looks the id up in
 * GhostList and falls back to Ghost.CreateTempGhost when it is absent; a null or empty token gives
 * a null ghost.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    public class MinimalGhostConverter : JsonConverter<Ghost>
    {
        public override Ghost ReadJson(JsonReader reader, System.Type objectType, Ghost existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            Ghost ghost = null;

            if (!JsonUtility.IsNullOrEmpty(reader, out JToken jToken))
            {
                int childId = jToken.ToObject<int>();
                ghost = GhostList.GetGhost(childId);
                if (ghost == null)
                {
                    ghost = Ghost.CreateTempGhost(childId);
                }
            }

            return ghost;
        }

        public override void WriteJson(JsonWriter writer, Ghost value, JsonSerializer serializer)
        {
            writer.WriteValue(value.TorrovioId);
        }
    }
}
