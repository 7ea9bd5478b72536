namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// "Control Id": the instance is the ghost of its container whose container identifier (the value of the native
    /// property the configuration names) is the instance's (made by IdentificationTechniqueFactory, and standing on
    /// the Ghost/GhostList members).
    /// </summary>
    public class ControlIdTechnique : IIdentificationTechnique
    {
        private readonly ControlIdTechniqueConfig mConfig;

        public ControlIdTechnique(ControlIdTechniqueConfig config)
        {
            mConfig = config;
            Enabled = config == null || config.Enabled;
        }

        public string Name => IdentificationTechniqueConstants.ControlIdTechnique;

        public bool Enabled { get; set; }

        public int DefaultPriority => 0;

        public Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            string identifier = frameworkServices.GetContainerUniqueIdentifier(instance);
            if (!Enabled || string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            Ghost ghost = GhostList.GetGhost(parent, identifier);
            if (ghost == null || !frameworkServices.IsCompatible(ghost, instance))
            {
                return null;
            }

            ghost.AssignedByControlId++;
            ghost.XrayTechniqueUsed = XrayTechniqueEnum.ControlId;
            return ghost;
        }
    }
}
