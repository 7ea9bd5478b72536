namespace Torrovio.Xray
{
    /// <summary>
    /// Index of a neighbor in the list a container's <see cref="Neighbors"/> keeps for a child.
    /// </summary>
    public enum NeighborEnum
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3
    }
}
