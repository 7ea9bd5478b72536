namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// "Neighbors": the instance is the ghost whose neighbor (left, right, top or bottom) is the ghost of the
    /// instance's neighbor in that direction.
    /// </summary>
    public class NeighborsTechnique : IIdentificationTechnique
    {
        public NeighborsTechnique(NeighborsTechniqueConfig config)
        {
            Enabled = config == null || config.Enabled;
        }

        public string Name => IdentificationTechniqueConstants.NeighborsTechnique;

        public bool Enabled { get; set; }

        public int DefaultPriority => 3;

        public Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName)
        {
            if (!Enabled || parent == null)
            {
                return null;
            }

            for (int direction = (int)NeighborEnum.Left; direction <= (int)NeighborEnum.Bottom; direction++)
            {
                object neighbor = parent.GetNeighborOfChild(direction, instance);
                Ghost neighborGhost = neighbor == null ? null : GhostList.GetGhost(neighbor);
                Ghost ghost = neighborGhost == null ? null : Ghost.FindGhostWithNeighbor(parent, neighborGhost.TorrovioId, direction);
                if (ghost != null && frameworkServices.IsCompatible(ghost, instance))
                {
                    ghost.AssignedByNeighbor++;
                    ghost.XrayTechniqueUsed = XrayTechniqueEnum.Neighbors;
                    return ghost;
                }
            }

            return null;
        }
    }
}
