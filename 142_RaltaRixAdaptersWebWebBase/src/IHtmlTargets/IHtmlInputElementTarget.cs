/*
 * Extends the element and form item contracts with the members an input of any InputType may need,
 * so image-style members such as Source, Alignment and UseMap sit beside text and checkbox
 * members. Implementations report which kind of input they are through InputType. IsPassword,
 * TextLength and UseMap are read-only, and all other properties here are settable.
 */
using System;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML input element target.
    /// </summary>
    public interface IHtmlInputElementTarget : IHtmlElementTarget, IHtmlFormElementItem
    {
        InputType InputType { get; }

        ImageAlignment Alignment { get; set; }

        string AlternateText { get; set; }

        int HorizontalSpace { get; set; }

        int VerticalSpace { get; set; }

        Uri Source { get; set; }

        string UseMap { get; }

        bool Checked { get; set; }

        bool ReadOnly { get; set; }

        int InputSize { get; set; }

        bool DefaultChecked { get; set; }

        string DefaultValue { get; set; }

        bool IsPassword { get; }

        char PasswordChar { get; set; }

        int MaxLength { get; set; }

        int TextLength { get; }

        void AppendText(string text);

        void Clear();

        event EventHandler ValueChanging;

        event EventHandler ValueChanged;

        event EventHandler TextChanged2;
    }
}
