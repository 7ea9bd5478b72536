/*
 * Input for a text input window. ValidationCallback, when set, maps the entered text to a
 * validation result.
 */
using System;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Design.Models
{
    public class TextInputWindowModel
    {
        public string Title { get; set; }

        public string FieldHeader { get; set; }

        public bool IsMultiLine { get; set; }

        public string Value { get; set; }

        public Func<string, InputValidationResultModel> ValidationCallback { get; set; }
    }
}
