/*
 * Choice item with text, selection state, a value and highlight colors; the generic subclass adds
 * a typed view of Value.
 */
using System.Drawing;

namespace Torrovio.Design.Models
{
    public class SelectionChoice
    {
        public string Text { get; set; }
        public bool IsSelected { get; set; }
        public object Value { get; set; }
        public Color HighlightColor { get; set; }
        public Color HighlightTextColor { get; set; }
    }

    public class SelectionChoice<T> : SelectionChoice
    {
        /// <summary>
        /// Hides the base Value but stores into it. A stored value of another type reads back as
        /// default, so a string "x" reads as 0 in SelectionChoice&lt;int&gt;.
        /// </summary>
        public new T Value
        {
            get => base.Value is T value ? value : default;
            set => base.Value = value;
        }
    }
}
