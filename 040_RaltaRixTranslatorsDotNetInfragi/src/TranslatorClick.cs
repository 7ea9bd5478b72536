namespace RaltaRix.Translators.DotNet.Infragistics
{
    /// <summary>
    /// The mouse action UltraWinGridTranslator.ClickCellInternal performs on a grid cell after its left click.
    /// </summary>
    public enum TranslatorClick
    {
        Click,
        DoubleClick,
        RightClick,
        MultiRightClick
    }
}
