namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// Identifies a control by its position relative to the other children of its container,
    /// trying left, right, top and bottom in turn.
    /// </summary>
    public class RelativePositionTechnique : IdentificationTechniqueBase
    {
        public RelativePositionTechnique(XrayTechniqueConfig techniqueConfig)
            : base(techniqueConfig, IdentificationTechniqueConstants.RelativePositionTechnique)
        {
        }

        public override Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            for (int direction = (int)RelativePositionEnum.Left; direction <= (int)RelativePositionEnum.Bottom; direction++)
            {
                int index = parent.GetRelativePositionOfChild(direction, instance);
                Ghost ghost = Assign(GhostList.GetGhostByRelativePosition(parent, direction, index), instance, frameworkServices, XrayTechniqueEnum.RelativePosition, callingEventName);
                if (ghost != null)
                {
                    ghost.RelativePositionDirectionUsed = direction;
                    return ghost;
                }
            }

            return null;
        }

        protected override void CountAssignment(Ghost ghost, bool clone)
        {
            ghost.AssignedByRelativePosition++;
        }
    }
}
