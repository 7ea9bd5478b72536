namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// "Relative Position": the instance is the ghost at the same index of its container's children ordered from the
    /// left, right, top or bottom, the first direction that gives a compatible ghost.
    /// </summary>
    public class RelativePositionTechnique : IIdentificationTechnique
    {
        public RelativePositionTechnique(XrayTechniqueConfig config)
        {
            Enabled = config == null || config.Enabled;
        }

        public string Name => IdentificationTechniqueConstants.RelativePositionTechnique;

        public bool Enabled { get; set; }

        public int DefaultPriority => 2;

        public Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            if (!Enabled || parent == null)
            {
                return null;
            }

            for (int direction = (int)RelativePositionEnum.Left; direction <= (int)RelativePositionEnum.Bottom; direction++)
            {
                int index = parent.GetRelativePositionOfChild(direction, instance);
                Ghost ghost = index < 0 ? null : GhostList.GetGhostByRelativePosition(parent, direction, index);
                if (ghost != null && frameworkServices.IsCompatible(ghost, instance))
                {
                    ghost.RelativePositionDirectionUsed = direction;
                    ghost.AssignedByRelativePosition++;
                    ghost.XrayTechniqueUsed = XrayTechniqueEnum.RelativePosition;
                    return ghost;
                }
            }

            return null;
        }
    }
}
