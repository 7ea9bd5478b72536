/*
 * Json.NET converter that reads an XrayFramework and fills its Techniques list, accepting two JSON
 * layouts. The legacy layout has a Techniques array; each entry names a config that
 * GetXrayTechniqueConfig supplies and the serializer populates. The other layout has one object
 * per technique with fixed fields, copied by hand onto the configs for Control Id, Neighbors,
 * Relative Position and Attribute Path. Writing is turned off.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    public class XrayFrameworkConverter : JsonConverter<XrayFramework>
    {
        public override XrayFramework ReadJson(JsonReader reader, System.Type objectType, XrayFramework existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JToken jObject = JToken.Load(reader);
            XrayFramework framework = new XrayFramework();
            // Name is required in both layouts.
            string frameworkName = jObject["Name"].ToString();
            framework.Name = frameworkName;

            // Support for the legacy json schema
            if (jObject["Techniques"] != null)
            {
                JArray techniqueArray = jObject["Techniques"] as JArray;
                foreach (JToken techique in techniqueArray)
                {
                    // Each entry's Name selects the config type; its remaining fields are filled
                    // by Populate.
                    string techniqueName = techique["Name"].ToString();
                    XrayTechniqueConfig xrayTechniqueConfig = XrayTechniqueConfig.GetXrayTechniqueConfig(techniqueName);
                    serializer.Populate(techique.CreateReader(), xrayTechniqueConfig);
                    // Entries keep their array order.
                    framework.Techniques.Add(xrayTechniqueConfig);
                }
            }
            else
            {
                // load the techniques from each of the technique config properties
                JObject controlIdTechnique = jObject["ControlIdTechnique"] as JObject;
                // This layout reads all four technique objects and their fields directly, so none
                // of them may be left out.
                string identifierPropertyName = controlIdTechnique["IdentifierPropertyName"].ToString();
                bool controlIdEnabled = (bool)controlIdTechnique["Enabled"];
                // If the lookup returned another config type, the as cast would give null.
                var controlIdTechConfig = XrayTechniqueConfig.GetXrayTechniqueConfig("Control Id") as ControlIdTechniqueConfig;
                controlIdTechConfig.IdentifierPropertyName = identifierPropertyName;
                controlIdTechConfig.Enabled = controlIdEnabled;

                JObject neighborsTechnique = jObject["NeighborsTechnique"] as JObject;
                // Tolerances are read as whole numbers from the X_Tolerance and Y_Tolerance
                // fields.
                int xTolerance = (int)neighborsTechnique["X_Tolerance"];
                int yTolerance = (int)neighborsTechnique["Y_Tolerance"];
                bool neighborsEnabled = (bool)neighborsTechnique["Enabled"];
                var neighborsTechConfig = XrayTechniqueConfig.GetXrayTechniqueConfig("Neighbors") as NeighborsTechniqueConfig;
                neighborsTechConfig.X_Tolerance = xTolerance;
                neighborsTechConfig.Y_Tolerance = yTolerance;
                neighborsTechConfig.Enabled = neighborsEnabled;

                JObject relativePosition = jObject["RelativePositionTechnique"] as JObject;
                bool relativePositionEnabled = (bool)relativePosition["Enabled"];
                // Relative Position and Attribute Path carry only an Enabled flag here.
                var relPosTechConfig = XrayTechniqueConfig.GetXrayTechniqueConfig("Relative Position");
                relPosTechConfig.Enabled = relativePositionEnabled;

                JObject attributePath = jObject["AttributePathTechnique"] as JObject;
                bool attributePathEnabled = (bool)attributePath["Enabled"];
                var attrPathTechConfig = XrayTechniqueConfig.GetXrayTechniqueConfig("Attribute Path");
                attrPathTechConfig.Enabled = attributePathEnabled;

                // In this layout techniques are always added as control id, neighbors, relative
                // position, attribute path.
                framework.Techniques.Add(controlIdTechConfig);
                framework.Techniques.Add(neighborsTechConfig);
                framework.Techniques.Add(relPosTechConfig);
                framework.Techniques.Add(attrPathTechConfig);
            }
            return framework;
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, XrayFramework value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
