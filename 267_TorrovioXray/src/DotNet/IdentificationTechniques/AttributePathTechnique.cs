namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// "Attribute Path": the instance is the ghost its attribute values lead to through its container's attribute
    /// graph (<see cref="AttributeGraphEngine.InsertControl"/>).
    /// </summary>
    public class AttributePathTechnique : IIdentificationTechnique
    {
        public AttributePathTechnique(XrayTechniqueConfig config)
        {
            Enabled = config == null || config.Enabled;
        }

        public string Name => IdentificationTechniqueConstants.AttributePathTechnique;

        public bool Enabled { get; set; }

        public int DefaultPriority => 1;

        public Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            if (!Enabled || parent == null || parent.Graph == null)
            {
                return null;
            }

            return AttributeGraphEngine.InsertControl(parent, instance, frameworkServices);
        }
    }
}
