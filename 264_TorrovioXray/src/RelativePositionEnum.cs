namespace Torrovio.Xray
{
    /// <summary>
    /// Index of a relative position in a container's relative position indices: from the left,
    /// the right, the top, the bottom.
    /// </summary>
    public enum RelativePositionEnum
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3
    }
}
