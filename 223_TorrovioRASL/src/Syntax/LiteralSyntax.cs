/*
 * Base for literal leaf nodes. Subclasses convert the raw value in ConvertToTypedValue. ToString
 * puts a parenthesized cast type name before the formatted text when one is set.
 */
using System;
using Torrovio.RASL.Parser;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public abstract class LiteralSyntax : Syntax, ICastTypeNameSyntax
    {
        protected abstract object ConvertToTypedValue(object value);

        public LiteralSyntax(object value)
        {
            // This is a virtual call from the base constructor, so overrides run before any
            // subclass constructor body and cannot rely on subclass fields.
            this.Value = this.ConvertToTypedValue(value);
        }

        public virtual object Value { get; }

        public virtual Type LiteralType => this.Value?.GetType();

        public string CastTypeName { get; set; }

        public override string ToString()
        {
            string text = this.FormatLiteralText();

            if (string.IsNullOrWhiteSpace(this.CastTypeName))
            {
                return text;
            }

            return "(" + this.CastTypeName + ")" + text;
        }

        protected virtual string FormatLiteralText()
        {
            return this.Value?.ToString();
        }
    }
}
