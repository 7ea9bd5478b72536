/*
 * Adds selection to select element targets by index, by value or by text, each SelectOptionBy
 * method returning a bool. The current choice is exposed as both an index and an option target,
 * and changes are announced through SelectedIndexChanged.
 */
using System;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML select element target.
    /// </summary>
    public interface IHtmlSelectElementTarget : IHtmlElementTarget, IHtmlFormElementItem
    {
        int SelectedIndex { get; set; }

        IHtmlOptionElementTarget SelectedOption { get; }

        VirtualHtmlCollection Options { get; }

        bool SelectOptionByIndex(int index);

        bool SelectOptionByValue(string value);

        bool SelectOptionByText(string text);

        event EventHandler SelectedIndexChanged;
    }
}
