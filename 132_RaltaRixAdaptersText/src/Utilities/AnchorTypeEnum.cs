namespace RaltaRix.Adapters.Text.Utilities
{
    /// <summary>
    /// How a partial screen is anchored on the screen in one direction (row or column): at any
    /// place, or at a given value.
    /// </summary>
    public enum AnchorTypeEnum
    {
        Any,
        Value
    }

    /// <summary>
    /// Whether a floating partial screen stands once on a screen or may stand several times.
    /// </summary>
    public enum FloatingAnchorOptionEnum
    {
        Single,
        Multiple
    }
}
