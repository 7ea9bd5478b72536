/*
 * Json.NET converter that stores a ghost's children as an array of TorrovioId integers. Reading
 * keeps the array order and maps each id to the ghost already in GhostList, or to a temporary
 * ghost from Ghost.CreateTempGhost when the list has none.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class GhostChildConverter : JsonConverter<List<Ghost>>
    {
        public override List<Ghost> ReadJson(JsonReader reader, System.Type objectType, List<Ghost> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var children = new List<Ghost>();
            // A null or empty token gives an empty list, never null.
            if (!JsonUtility.IsNullOrEmpty(reader, out JToken jToken))
            {
                JArray inputArray = jToken as JArray;
                List<int> inputList = inputArray.ToObject<List<int>>();
                foreach (var childId in inputList)
                {
                    var child = GhostList.GetGhost(childId);
                    if (child == null)
                    {
                        child = Ghost.CreateTempGhost(childId);
                    }

                    children.Add(child);
                }
            }

            return children;
        }

        public override void WriteJson(JsonWriter writer, List<Ghost> value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var child in value)
            {
                // Only the id is written, not the child's other fields.
                writer.WriteValue(child.TorrovioId);
            }
            writer.WriteEndArray();
        }
    }
}
