namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// Identifies a control by the attribute(s) known to be unique within its container
    /// (the container unique identifier the framework builds from them).
    /// </summary>
    public class ControlIdTechnique : IdentificationTechniqueBase
    {
        public ControlIdTechnique(ControlIdTechniqueConfig techniqueConfig)
            : base(techniqueConfig, IdentificationTechniqueConstants.ControlIdTechnique)
        {
        }

        public override Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            string identifier = frameworkServices.GetContainerUniqueIdentifier(instance);
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            return Assign(GhostList.GetGhost(parent, identifier), instance, frameworkServices, XrayTechniqueEnum.ControlId, callingEventName);
        }

        protected override void CountAssignment(Ghost ghost, bool clone)
        {
            if (clone) { ghost.AssignedByControlIdClone++; } else { ghost.AssignedByControlId++; }
        }
    }
}
