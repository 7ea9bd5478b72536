using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    /// <summary>
    /// Reads a ghost from its saved properties. The parent is saved as ParentId only, so the ghost gets
    /// the listed ghost of that id, or a temporary ghost holding it until the references are fixed.
    /// </summary>
    public class GhostConverter : JsonConverter<Ghost>
    {
        public override Ghost ReadJson(JsonReader reader, System.Type objectType, Ghost existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (!JsonUtility.IsNullOrEmpty(reader, out JToken ghostToken))
            {
                Ghost ghost = new Ghost();
                serializer.Populate(ghostToken.CreateReader(), ghost);

                int parentId = ghost.ParentId;
                ghost.Parent = GhostList.GetGhost(parentId) ?? Ghost.CreateTempGhost(parentId);

                return ghost;
            }

            return null;
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, Ghost value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
