namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// Identifies a control through a nearby control (left, top, right, bottom) that is already
    /// identified: the ghost whose recorded neighbor is that control's ghost.
    /// </summary>
    public class NeighborsTechnique : IdentificationTechniqueBase
    {
        private static readonly int[] Directions = { 0, 2, 1, 3 };

        public NeighborsTechnique(NeighborsTechniqueConfig techniqueConfig)
            : base(techniqueConfig, IdentificationTechniqueConstants.NeighborsTechnique)
        {
        }

        public override Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            foreach (int direction in Directions)
            {
                object neighbor = parent.GetNeighborOfChild(direction, instance);
                Ghost neighborGhost = neighbor == null ? null : GhostList.GetGhost(neighbor);
                if (neighborGhost == null || neighborGhost.XrayTechniqueUsed == XrayTechniqueEnum.None)
                {
                    continue;
                }

                Ghost ghost = Assign(Ghost.FindGhostWithNeighbor(parent, neighborGhost.TorrovioId, direction), instance, frameworkServices, XrayTechniqueEnum.Neighbors, callingEventName);
                if (ghost != null)
                {
                    return ghost;
                }
            }

            return null;
        }

        protected override void CountAssignment(Ghost ghost, bool clone)
        {
            if (clone) { ghost.AssignedByNeighborClone++; } else { ghost.AssignedByNeighbor++; }
        }
    }
}
