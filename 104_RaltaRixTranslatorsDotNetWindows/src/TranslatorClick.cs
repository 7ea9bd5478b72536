namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// The kind of mouse click a translator sends to a cell or item.
    /// </summary>
    public enum TranslatorClick
    {
        LeftClick,
        LeftDoubleClick,
        RightClick,
        RightDoubleClick
    }
}
