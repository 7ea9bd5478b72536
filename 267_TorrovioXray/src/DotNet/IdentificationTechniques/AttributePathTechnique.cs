namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// Identifies a control by the shortest set of attributes that sets it apart in its
    /// container: the container's attribute graph (<see cref="AttributeGraphEngine"/>).
    /// </summary>
    public class AttributePathTechnique : IdentificationTechniqueBase
    {
        public AttributePathTechnique(XrayTechniqueConfig techniqueConfig)
            : base(techniqueConfig, IdentificationTechniqueConstants.AttributePathTechnique)
        {
        }

        public override Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            // The graph engine assigns the instance and counts the assignment itself.
            return AttributeGraphEngine.InsertControl(parent, instance, frameworkServices);
        }

        protected override void CountAssignment(Ghost ghost, bool clone)
        {
        }
    }
}
