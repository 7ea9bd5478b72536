namespace RaltaRix.Adapters
{
    public enum MaskEventOption
    {
        Inherit  = 0, // Default
        True     = 1,
        False    = 2
    }
}
