namespace RaltaRix.Translators.DotNet.DevComponents
{
    /// <summary>
    /// The mouse button and click count DataGridViewXTranslator.doClickCell emulates on a grid cell.
    /// </summary>
    public enum TranslatorClick
    {
        Left,
        LeftDouble,
        Right,
        RightDouble
    }
}
