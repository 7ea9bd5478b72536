namespace Torrovio.AI.Design.ViewModels
{
    /// <summary>
    /// How the DateTimeConverter shows a date and time (its converter parameter).
    /// </summary>
    public enum DateTimeFormatType
    {
        LongDate,
        ShortDate,
        LongTime,
        ShortTime
    }
}
