/*
 * Members take implicit values from zero in declared order, so an unset field reads as Button.
 * Inserting a member shifts every later value, which matters wherever these numbers are stored or
 * compared.
 */
using System;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Specifies the type of input element.
    /// </summary>
    public enum InputType
    {
        Button,
        CheckBox,
        Color,
        Datetime,
        Email,
        File,
        Hidden,
        Image,
        Month,
        Number,
        Password,
        Radio,
        Range,
        Reset,
        Search,
        Submit,
        Tel,
        Text,
        Time,
        Url,
        Week,
    }
}
